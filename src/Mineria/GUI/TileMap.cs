/*
 * Builds one Unity mesh of quads lying in the XZ plane, with one quad per cell of a mapWidth by
 * mapHeight grid of Tile objects, each textured from a cell of a matRows by matColumns atlas.
 * Callers store tiles through Tiles and then call UpdateTileMap. The first call allocates the
 * buffers, creates the Mesh, MeshFilter and MeshRenderer and assigns the material. Later calls
 * rewrite only dirty tiles and re-upload UVs, vertices and colours. Cell (x,y) owns four vertices
 * starting at (x*mapHeight+y)*4 and six indices starting at (x*mapHeight+y)*6.
 */
using UnityEngine;
using System.Text;

namespace Mineria.GUI
{
	public class TileMap: Mineria.Data.DisposableObject
	{
		private Material _matTile;
		private int _matRows;
		private int _matColumns;

		private float _tileWidth;
		private float _tileHeight;
		
		private bool _fInitialized;
		
		/// <summary>
		/// These buffers persist between calls, so cells that are not rebuilt keep whatever was
		/// last written for them.
		/// </summary>
		private Vector3[] _rgVertex;
		private Vector2[] _rgUV;
		private int[] _rgTriangle;
		private Color[] _rgColor;

		private GameObject _goTile;
		private int _mapWidth;
		private int _mapHeight;
		/// <summary>
		/// Entries stay null until the caller fills them through Tiles, and null cells are skipped
		/// during rebuilds.
		/// </summary>
		private Tile[,] _mapTiles;

		/// <summary>
		/// Only creates an empty child GameObject named "Tile" under parent; no mesh exists until
		/// UpdateTileMap. The material must have a mainTexture by then, because its size is read
		/// there.
		/// </summary>
		public TileMap(Transform parent, Material mat, int matRows, int matColumns, int mapWidth, int mapHeight, float tileWidth, float tileHeight)
		{
			_matTile = mat;
			_matRows = matRows;
			_matColumns = matColumns;

			_mapWidth = mapWidth;
			_mapHeight = mapHeight;

			_tileWidth = tileWidth;
			_tileHeight = tileHeight;

			_mapTiles = new Tile[_mapWidth, _mapHeight];
			
			_fInitialized = false;

			_goTile = new GameObject("Tile");
			_goTile.transform.parent = parent;
		}

		public GameObject TileObject { get { return _goTile; } }
		public int Width { get { return _mapWidth; } }
		public int Height { get { return _mapHeight; } }
		public Tile[,] Tiles { get { return _mapTiles; } }
		/// <summary>
		/// Returns the existing MeshRenderer or adds one on first access.
		/// </summary>
		public MeshRenderer Renderer {
			get {
				var ret = _goTile.GetComponent<MeshRenderer>();
				if(ret == null) {
					ret = _goTile.AddComponent<MeshRenderer>();
				}

				return ret;
			}
		}
		
		#region implemented abstract members of DisposableObject
		/// <summary>
		/// Destroys the child GameObject through ResourceHelper and drops the grid and the vertex,
		/// UV and index buffers.
		/// </summary>
		protected override void _DisposeInternal ()
		{
			ResourceHelper.DestroyAndClear(ref _goTile);
			_mapTiles = null;
			
			_rgVertex = null;
			_rgUV = null;
			_rgTriangle = null;
			
			_mapTiles = null;
		}
		#endregion

		public void UpdateTileMap()
		{
			UpdateTileMap(false);
		}

		/// <summary>
		/// Lists the four vertex positions of every cell, x-major, matching the buffer layout;
		/// returns an empty string before the first build.
		/// </summary>
		public string DumpTileMap()
		{
			StringBuilder sb = new StringBuilder();
			if(_rgVertex != null) {
				for(int x = 0; x < _mapWidth; ++x) {
					for(int y = 0; y < _mapHeight; ++y) {
						sb.AppendLine(string.Format("x {0}, y {1}", x, y));
						sb.AppendLine(string.Format("v1 {0}, {1}, {2}", _rgVertex[(x*_mapHeight+y)*4].x, _rgVertex[(x*_mapHeight+y)*4].y, _rgVertex[(x*_mapHeight+y)*4].z));
						sb.AppendLine(string.Format("v2 {0}, {1}, {2}", _rgVertex[(x*_mapHeight+y)*4+1].x, _rgVertex[(x*_mapHeight+y)*4+1].y, _rgVertex[(x*_mapHeight+y)*4+1].z));
						sb.AppendLine(string.Format("v3 {0}, {1}, {2}", _rgVertex[(x*_mapHeight+y)*4+2].x, _rgVertex[(x*_mapHeight+y)*4+2].y, _rgVertex[(x*_mapHeight+y)*4+2].z));
						sb.AppendLine(string.Format("v4 {0}, {1}, {2}", _rgVertex[(x*_mapHeight+y)*4+3].x, _rgVertex[(x*_mapHeight+y)*4+3].y, _rgVertex[(x*_mapHeight+y)*4+3].z));
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The normals are recomputed only when fRecalculateNormal is true, on the first build and
		/// on later ones alike.
		/// </summary>
		public void UpdateTileMap(bool fRecalculateNormal)
		{
			if(!_fInitialized) {
				_rgVertex = new Vector3[_mapWidth * _mapHeight * 4];
				_rgTriangle = new int[_mapWidth * _mapHeight * 6];
				_rgUV = new Vector2[_mapWidth * _mapHeight * 4];
				_rgColor = new Color[_mapWidth * _mapHeight * 4];
				// Two triangles per cell; for cell i = 1 these are (4,6,5) and (6,7,5), using the
				// corner order (x,y), (x+1,y), (x,y+1), (x+1,y+1).
				for(int i = 0; i < _mapWidth * _mapHeight; ++i) {
					_rgTriangle[i*6] = i*4 + 0;
					_rgTriangle[i*6+1] = i*4 + 2;
					_rgTriangle[i*6+2] = i*4 + 1;
					_rgTriangle[i*6+3] = i*4 + 2;
					_rgTriangle[i*6+4] = i*4 + 3;
					_rgTriangle[i*6+5] = i*4 + 1;
				}
			}
			
			int x, y, tX, tY;
			// One texel expressed in UV units; some atlas corners below are pulled inward by this
			// amount.
			float UVXOffset = 1.0f / _matTile.mainTexture.width;
			float UVYOffset = 1.0f / _matTile.mainTexture.height;
			for(x = 0; x < _mapWidth; ++x) {
				for(y = 0; y < _mapHeight; ++y) {
					// Only dirty cells are rebuilt; a cell still null keeps zeroed vertices and
					// stays degenerate until it is assigned.
					if(_mapTiles[x,y] != null && _mapTiles[x,y].IsDirty) {
						// Offset of the Tile
						Vector3 VOffset = new Vector3(_mapTiles[x,y].Offset.x, 0f, _mapTiles[x,y].Offset.y);
						
						// Vertices
						_rgVertex[(x*_mapHeight+y)*4] = new Vector3(_tileWidth*(x-(_mapWidth/2.0f)), 0f, _tileHeight*(y-(_mapHeight/2.0f))) + VOffset + new Vector3(_tileWidth, 0, _tileHeight)*(1 - _mapTiles[x,y].Scale);
						// The grid is centred on the origin. With mapWidth 4 and tileWidth 1, cell
						// x = 0 spans X -2 to -1. Every corner moves inward by the tile size times
						// (1 - Scale), so the visible width is tileWidth*(2*Scale-1). Scale 1
						// gives a full tile, 0.75 gives half, and 0.5 collapses the tile to a
						// point. Offset.x and Offset.y shift the tile along X and Z.
						_rgVertex[(x*_mapHeight+y)*4+1] = new Vector3(_tileWidth*(x+1-(_mapWidth/2.0f)), 0f, _tileHeight*(y-(_mapHeight/2.0f))) + VOffset + new Vector3(-_tileWidth, 0, _tileHeight)*(1 - _mapTiles[x,y].Scale);
						_rgVertex[(x*_mapHeight+y)*4+2] = new Vector3(_tileWidth*(x-(_mapWidth/2.0f)), 0f, _tileHeight*(y+1-(_mapHeight/2.0f))) + VOffset + new Vector3(_tileWidth, 0, -_tileHeight)*(1 - _mapTiles[x,y].Scale);
						_rgVertex[(x*_mapHeight+y)*4+3] = new Vector3(_tileWidth*(x+1-(_mapWidth/2.0f)), 0f, _tileHeight*(y+1-(_mapHeight/2.0f))) + VOffset + new Vector3(-_tileWidth, 0, -_tileHeight)*(1 - _mapTiles[x,y].Scale);

						// coloring
						_rgColor[(x*_mapHeight+y)*4] = _mapTiles[x,y].Color;
						_rgColor[(x*_mapHeight+y)*4 + 1] = _mapTiles[x,y].Color;
						_rgColor[(x*_mapHeight+y)*4 + 2] = _mapTiles[x,y].Color;
						_rgColor[(x*_mapHeight+y)*4 + 3] = _mapTiles[x,y].Color;

						// triangle indexes
						if(!_fInitialized) {
							// Writes the same indices as the allocation loop, only for dirty cells
							// and only during the first build.
							_rgTriangle[(x*_mapHeight+y)*6] = (x*_mapHeight+y)*4 + 0;
							_rgTriangle[(x*_mapHeight+y)*6+1] = (x*_mapHeight+y)*4 + 2;
							_rgTriangle[(x*_mapHeight+y)*6+2] = (x*_mapHeight+y)*4 + 1;
							_rgTriangle[(x*_mapHeight+y)*6+3] = (x*_mapHeight+y)*4 + 2;
							_rgTriangle[(x*_mapHeight+y)*6+4] = (x*_mapHeight+y)*4 + 3;
							_rgTriangle[(x*_mapHeight+y)*6+5] = (x*_mapHeight+y)*4 + 1;
						}
						
						tX = 0;
						tY = 0;
						// A TileID outside the atlas falls back to cell 0. Otherwise, with
						// matColumns 4, TileID 6 gives row 1, column 2.
						if(_mapTiles[x,y].TileID < _matRows * _matColumns) {
							tY = _mapTiles[x,y].TileID / _matColumns;
							tX = _mapTiles[x,y].TileID % _matColumns;
						}

						// UV
						Vector2 uvLT, uvLB, uvRT, uvRB; // Left Top, Left Bottom, Right Top, Right Bottom
						// Every case computes the same four atlas points, (u0,v0), (u1,v0),
						// (u0,v1) and (u1,v1), each with its own texel insets. Only the corner
						// variable that receives each point changes, so rotation happens by
						// reassigning UVs, not by moving vertices.
						switch(_mapTiles[x,y].Rotation) {
						case Tile.ROTATION.ClockWise_90:
							uvLB = new Vector2((float)tX / (float)_matColumns + UVXOffset, (float)tY / (float)_matRows + UVYOffset);
							uvRT = new Vector2((float)(tX + 1) / (float)_matColumns - UVXOffset, (float)tY / (float)_matRows);
							uvLT = new Vector2((float)tX / (float)_matColumns, (float)(tY + 1) / (float)_matRows - UVYOffset);
							uvRB = new Vector2((float)(tX + 1) / (float)_matColumns - UVXOffset, (float)(tY + 1) / (float)_matRows - UVYOffset);
							break;
						case Tile.ROTATION.ClockWise_180:
							uvRT = new Vector2((float)tX / (float)_matColumns + UVXOffset, (float)tY / (float)_matRows + UVYOffset);
							uvRB = new Vector2((float)(tX + 1) / (float)_matColumns - UVXOffset, (float)tY / (float)_matRows);
							uvLB = new Vector2((float)tX / (float)_matColumns, (float)(tY + 1) / (float)_matRows - UVYOffset);
							uvLT = new Vector2((float)(tX + 1) / (float)_matColumns - UVXOffset, (float)(tY + 1) / (float)_matRows - UVYOffset);
							break;
						case Tile.ROTATION.ClockWise_270:
							uvRB = new Vector2((float)tX / (float)_matColumns + UVXOffset, (float)tY / (float)_matRows + UVYOffset);
							uvLT = new Vector2((float)(tX + 1) / (float)_matColumns - UVXOffset, (float)tY / (float)_matRows);
							uvRT = new Vector2((float)tX / (float)_matColumns, (float)(tY + 1) / (float)_matRows - UVYOffset);
							uvLB = new Vector2((float)(tX + 1) / (float)_matColumns - UVXOffset, (float)(tY + 1) / (float)_matRows - UVYOffset);
							break;
						default:
							uvLT = new Vector2((float)tX / (float)_matColumns + UVXOffset, (float)tY / (float)_matRows + UVYOffset);
							uvLB = new Vector2((float)(tX + 1) / (float)_matColumns - UVXOffset, (float)tY / (float)_matRows);
							uvRB = new Vector2((float)tX / (float)_matColumns, (float)(tY + 1) / (float)_matRows - UVYOffset);
							uvRT = new Vector2((float)(tX + 1) / (float)_matColumns - UVXOffset, (float)(tY + 1) / (float)_matRows - UVYOffset);
							break;
						}
						
						// Flips only permute which corner UV each of vertices 0 to 3 receives.
						// With no flip and no rotation, vertex 0 at (x,y) gets (u0,v0) and vertex
						// 1 at (x+1,y) gets (u1,v0), so U follows X and V follows Z.
						if(_mapTiles[x,y].FlipX) {
							if(_mapTiles[x,y].FlipY) {
								_rgUV[(x*_mapHeight+y)*4] = uvRT;
								_rgUV[(x*_mapHeight+y)*4+1] = uvRB;
								_rgUV[(x*_mapHeight+y)*4+2] = uvLB;
								_rgUV[(x*_mapHeight+y)*4+3] = uvLT;
							} else {
								_rgUV[(x*_mapHeight+y)*4] = uvLB;
								_rgUV[(x*_mapHeight+y)*4+1] = uvLT;
								_rgUV[(x*_mapHeight+y)*4+2] = uvRT;
								_rgUV[(x*_mapHeight+y)*4+3] = uvRB;
							}
						} else {
							if(_mapTiles[x,y].FlipY) {
								_rgUV[(x*_mapHeight+y)*4] = uvRB;
								_rgUV[(x*_mapHeight+y)*4+1] = uvRT;
								_rgUV[(x*_mapHeight+y)*4+2] = uvLT;
								_rgUV[(x*_mapHeight+y)*4+3] = uvLB;
							} else {
								_rgUV[(x*_mapHeight+y)*4] = uvLT;
								_rgUV[(x*_mapHeight+y)*4+1] = uvLB;
								_rgUV[(x*_mapHeight+y)*4+2] = uvRB;
								_rgUV[(x*_mapHeight+y)*4+3] = uvRT;
							}
						}
						
						// Clearing the flag here makes later calls skip this cell until one of its
						// properties changes.
						_mapTiles[x,y].ClearDirtyFlag();
					}
				}
			}
			
			if(!_fInitialized) {
				MeshFilter mf = _goTile.GetComponent<MeshFilter>();
				if(mf == null) {
					mf = _goTile.AddComponent<MeshFilter>();
				}
				
				// The object initializer assigns in the listed order, so the vertices exist before
				// the triangles that index them are set. Triangles are set only here and are never
				// re-uploaded.
				mf.mesh = new Mesh {
					vertices = _rgVertex,
					uv = _rgUV,
					triangles = _rgTriangle,
					colors = _rgColor
				};

				if(fRecalculateNormal) {
					mf.mesh.RecalculateNormals();
				}
				
				// This goes through Renderer, which adds the MeshRenderer if it is missing.
				Renderer.sharedMaterial = _matTile;
				
				_fInitialized = true;
			} else {
				// Later builds reuse the MeshFilter and Mesh from the first build and replace only
				// UVs, vertices and colours.
				MeshFilter mf = _goTile.GetComponent<MeshFilter>();
				mf.mesh.uv = _rgUV;
				mf.mesh.vertices = _rgVertex;
				mf.mesh.colors = _rgColor;
				if(fRecalculateNormal) {
					mf.mesh.RecalculateNormals();
				}
			}
		}
	}

}
