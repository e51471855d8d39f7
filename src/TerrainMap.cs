/*
 * Loads a gzip-compressed terrain grid from a resource on the first use of Instance, then cuts 32
 * by 32 blocks out of it to create the map cells for a sector.
 */
using System.Collections.Generic;
using UnityEngine;
using SH.Model;

public sealed class TerrainMap {
	public int RowCount;
	public int ColumnCount;
	public byte[][] Cells;
	private static TerrainMap _instance;

	private static TerrainMap _Load() // synchronous
	{
		// The data holds row count and column count as big-endian 32-bit ints, followed by each
		// row's bytes in order.
		var www = (Resources.Load(Constant.Resources.PritvyMapBin) as TextAsset);
		var baseStream = new System.IO.MemoryStream(www.bytes);
		var stream = new GzipStream(baseStream, EncodingMode.Decompress);
		var reader = new System.IO.BinaryReader(stream);
		var ret = new TerrainMap();
		ret.RowCount = System.BitConverter.ToInt32(reader.ReadBytes(4), 0).NetworkToHostOrder();
		ret.ColumnCount = System.BitConverter.ToInt32(reader.ReadBytes(4), 0).NetworkToHostOrder();
		ret.Cells = new byte[ret.RowCount][];
		for (int i = 0; i < ret.RowCount; i++)
		{
			ret.Cells[i] = reader.ReadBytes(ret.ColumnCount);
		}
		return ret;
	}

	public static TerrainMap Instance { get { if (_instance == null) { _instance = _Load(); } return _instance; } }

	/// <summary>
	/// A sector without a parent yields an empty list. Bytes above 10 become cells at the sector's
	/// local coordinates unless the slot is occupied, or the cell is category 2 within radius 10 of
	/// the parent's reserved position. Each cell id gets PERMANENT_FLAG appended.
	/// </summary>
	public List<MapCell> CreateMapCells(MapSector chunk)
	{
		var ret = new List<MapCell>();
		if (chunk.Parent != null)
		{
			var seed1 = RowCount / 32;
			var seed2 = ColumnCount / 32;
			// With a 128 by 64 map, seed1 = 4, seed2 = 2 and there are 8 blocks. Seed 6 selects
			// block row 3, column 0.
			var seed = (chunk.X * seed1 + chunk.Y + chunk.Parent.Seed) % (seed1 * seed2);
			var seed_1 = seed / seed2;
			var seed_2 = seed % seed2;
			for (int m = 0; m < 32; m++)
			{
				for (int n = 0; n < 32; n++)
				{
					var t = Cells[seed_1 * 32 + m][seed_2 * 32 + n];
					if (t > 10)
					{
						var localX = chunk.X * 32 + m;
						var localY = chunk.Y * 32 + n;
						if (!chunk.Parent.IsSlotOccupied(localX, localY))
						{
							var kind = TerrainLookup.Current.GetTerrain(t);
							// the main castle position is predetermined
							if (chunk.Parent.IsWithinCellRadius(localX, localY, 10) && kind.Category == 2)
							{
								continue;
							}
							var cell = MapCell.Create(kind.Category, localX, localY, kind.Level, chunk.Parent.Id);
							cell.MapCellID += PERMANENT_FLAG;
							ret.Add(cell);
						}
					}
				}
			}
		}
		return ret;
	}

	private const string PERMANENT_FLAG = "-1";
}
