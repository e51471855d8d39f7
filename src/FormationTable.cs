/*
 * Holds formation data as rows of level entries. The table is loaded lazily from persistent
 * storage through Current and saved back when a non-null table is assigned. Lookups clamp levels
 * and map row -1 to a shared placeholder entry.
 */
using System;

public sealed class FormationTable : IGridMap
{
	[StringKey("A")]
	public string Code;

	[StringKey("B")]
	public MapObjectData[][] Levels;

	[Singleton]
	private static FormationTable _current;

	private static MapObjectData _none = new MapObjectData() { Id = -1, NameKey = "formation_none", Category = 0, DescriptionKey = "formation_none" };

	public FormationTable() { }

	/// <summary>
	/// Level is clamped to between 1 and the row's length, then made zero-based: with 5 levels,
	/// level 9 reads index 4 and level 0 reads index 0. Rows at or past Levels.Length give null.
	/// </summary>
	public MapObjectData GetCell(long row, long level)
	{
		MapObjectData ret = null;
		if (row == -1) {
			ret = _none;
		} else if (row < Levels.Length) {
			level = Math.Max(1L, Math.Min(level, (long)Levels[(int)row].Length));
			ret = Levels[(int)row][(int)level - 1];
		}
		return ret;
	}

	public int GetCellIndex(long row)
	{
		int count = 0;
		if (row < Levels.Length) {
			count = Levels[(int)row].Length;
		}
		return count;
	}

	/// <summary>
	/// Reads the stat from the highest level of row 0.
	/// </summary>
	public int ComputeStat(int stat)
	{
		return GetCell(0, GetCellIndex(0)).GetLevelValue(stat);
	}

	/// <summary>
	/// Returns the 1-based position of the first row-0 level whose chosen stat exceeds threshold,
	/// or the length plus 1 if none does. For example, values 5, 8, 12 with threshold 10 give 3.
	/// </summary>
	public int CountUntilThreshold(MapObjectData data, int threshold)
	{
		var levels = Levels[0];
		int i = 0;
		for (; i < levels.Length; i++) {
			int value = 0;
			switch (data.Category) {
				case 2:
					value = levels[i].GetLevelValue(11);
					break;
				case 1:
					value = levels[i].GetLevelValue(1);
					break;
				case 4:
					value = levels[i].GetLevelValue(30);
					break;
				default:
					value = levels[i].GetLevelValue(data.Id);
					break;
			}
			if (value > threshold) {
				break;
			}
		}
		return i + 1;
	}

	[Singleton]
	public static FormationTable Current {
		get {
			if (_current == null) {
				_current = AppEnvironment.LoadPersistent<FormationTable>("formation_table");
			}
			return _current;
		}
		set {
			if (value != null) {
				_current = value;
				AppEnvironment.SavePersistent<FormationTable>(_current, "formation_table");
			}
		}
	}
}
