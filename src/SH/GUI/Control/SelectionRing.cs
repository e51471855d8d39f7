/*
 * Shows two circles sized to Size tiles, with the outer one spinning once per
 * MillisecondsPerCircle, and an optional tile grid under them. The grid's tiles are set to ID 0
 * when IsValid and 3 otherwise. Init must run before Size is set and before the first Update,
 * since both use the circle objects it finds.
 */
using Mineria.GUI;
using UnityEngine;

namespace SH.GUI.Control
{
	public class SelectionRing : MonoBehaviour
	{
		#region Public vars
		public Material Grid;
		public TileMap Tiles;
		public int MillisecondsPerCircle = 1000;
		#endregion

		#region Private vars
		GameObject _circleInner;
		GameObject _circleOuter;
		int _size;
		bool _isValid;
		bool _isGridVisible;
		#endregion

		#region Public properties
		public int Size
		{
			get { return _size; }

			set
			{
				if (_size != value)
				{
					_size = value;

					// The circles span Size tiles plus 20 percent; Size 3 scales to 3.6 tiles.
					var scale = new Vector3(_size * ScreenGeometry.tileSize, _size * ScreenGeometry.tileSize, 1f) * 1.2f;

					_circleInner.transform.localScale = scale;
					_circleOuter.transform.localScale = scale;

					_UpdateTiles();
				}
			}
		}

		/// <summary>
		/// Unlike Size and IsGridVisible, this setter rebuilds the grid even when the value is
		/// unchanged.
		/// </summary>
		public bool IsValid
		{
			get { return _isValid; }

			set
			{
				_isValid = value;

				_UpdateTiles();
			}
		}

		public bool IsGridVisible
		{
			get { return _isGridVisible; }

			set
			{
				if (_isGridVisible != value)
				{
					_isGridVisible = value;

					_UpdateTiles();
				}
			}
		}
		#endregion

		#region Public methods
		public void Init()
		{
			_circleInner = this.FindChildByName("CircleInner");
			_circleOuter = this.FindChildByName("CircleOuter");

			_circleInner.GetComponent<Renderer>().sortingLayerName = "Layer Control";
			_circleOuter.GetComponent<Renderer>().sortingLayerName = "Layer Control";
		}

		private void Update()
		{
			// Millisecond phase inside one turn: at 2.25 s with 1000 ms per turn, 2250 % 1000 =
			// 250 gives 90 degrees.
			var circleOuterRotation = Mathf.CeilToInt((Mathf.CeilToInt(Time.time * 1000) % MillisecondsPerCircle) / (float)MillisecondsPerCircle * 360);
			_circleOuter.transform.localRotation = Quaternion.Euler(new Vector3(90, circleOuterRotation, 0));
		}
		#endregion

		#region Private methods
		private void _UpdateTiles()
		{
			if (_isGridVisible)
			{
				if (Tiles != null)
				{
					#region Resize grid if needed
					// The map is destroyed and recreated whenever its width or height differs from
					// Size.
					if (Tiles.Width != _size || Tiles.Height != _size) {
						ResourceHelper.DestroyAndClear(ref Tiles);
					}
					#endregion
				}
				

				if (Tiles == null)
				{
					Tiles = new TileMap(transform, Grid, 4, 4, _size / 2, _size / 2, ScreenGeometry.tileSize * 2, ScreenGeometry.tileSize * 2);
					Tiles.TileObject.transform.localPosition = Vector3.zero;
				}

				#region Validity adjustment
				for (int i = 0; i < Tiles.Width; i++) 
				{
					for (int j = 0; j < Tiles.Height; j++)
					{
						if (Tiles.Tiles[i, j] == null) {
							Tiles.Tiles[i, j] = new Tile();
						}
						Tiles.Tiles[i, j].TileID = (byte)(_isValid ? 0 : 3);
					}
				}
				#endregion
				
				Tiles.UpdateTileMap();
			}
			else
			{
				// Hiding the grid destroys the map; showing it again creates a new one.
				ResourceHelper.DestroyAndClear(ref Tiles);
			}
		}
		#endregion
	}
}
