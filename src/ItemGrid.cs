/*
 * Holds persisted rows of UnitTemplate entries, one row per user level, and answers which entry
 * applies for a given level and count. The shared instance is loaded from persistent storage the
 * first time it is read, and it is saved again whenever a non-null value is assigned.
 */
using System;

public sealed class ItemGrid
{
	[StringKey("A")]
	public string LookupName;

	[StringKey("B")]
	public UnitTemplate[][] Rows;

	[Singleton]
	private static ItemGrid _current;

	public UnitTemplate GetEntry(int userLevel, int heroCounts)
	{
		return GetLevelSpec(userLevel, heroCounts);
	}

	private UnitTemplate GetLevelSpec(int userLevel, int heroCounts)
	{
		UnitTemplate item = null;
		if (0 <= userLevel && userLevel < Rows.Length && Rows[userLevel] != null)
		{
			// Counts below 1 become 1, so the 1-based index below never reaches -1; for example, 0
			// selects Rows[level][0].
			heroCounts = Math.Max(1, heroCounts);
			if (0 < heroCounts && heroCounts <= Rows[userLevel].Length)
			{
				item = Rows[userLevel][heroCounts - 1];
			}
			else
			{
				item = Rows[userLevel][0];
			}
		}
		// Stays null when the level is out of range or its row is null.
		return item;
	}

	public int CountReached(int userLevel, long userExp)
	{
		int i = 0;
		if (0 <= userLevel && userLevel < Rows.Length)
		{
			// Counts the leading entries whose Cost is at most userExp, stopping at the first one
			// that is too costly. With costs 10, 50, 200 and userExp 60, the result is 2.
			for (; i < Rows[userLevel].Length && userExp >= Rows[userLevel][i].Cost; i++)
			{
			}
		}
		return i;
	}

	public int GetRowLength(int userLevel)
	{
		int result = 0;
		if (0 <= userLevel && userLevel < Rows.Length && Rows[userLevel] != null)
		{
			result = Rows[userLevel].Length;
		}
		return result;
	}

	[Singleton]
	public static ItemGrid Current
	{
		get
		{
			// Loaded lazily on the first read; afterwards the cached instance is returned.
			if (_current == null)
			{
				_current = AppEnvironment.LoadPersistent<ItemGrid>("UserLevelLimitModel");
			}
			return _current;
		}
		set
		{
			// Null assignments are ignored, so the cached instance is never cleared through this
			// setter.
			if (value != null)
			{
				_current = value;
				AppEnvironment.SavePersistent<ItemGrid>(_current, "UserLevelLimitModel");
			}
		}
	}
}
