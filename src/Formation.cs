/*
 * Holds a labelled array of ServerConfigRecord entries with index lookup. Current lazily loads the
 * instance from persistent storage and caches it in a static field. Setting Current replaces the
 * cache and saves it.
 */
using Mineria.Utils;
using System;

public sealed class Formation : IItemLookup
{
	[StringKey("A")]
	public String Label;
	[StringKey("B")]
	public ServerConfigRecord[] Units;

	/// <summary>
	/// Indexes past the end return null. A negative index is not checked.
	/// </summary>
	public ServerConfigRecord GetItem(int index)
	{
		ServerConfigRecord record = null;
		if (index < this.Units.Length)
		{
			record = this.Units[index];
		}
		return record;
	}

	[Singleton]
	public static Formation Current
	{
		get
		{
			if (Formation.current == null)
			{
				Formation.current = AppEnvironment.LoadPersistent<Formation>(StringTable.igx(-474680929));
			}
			return Formation.current;
		}
		set
		{
			// Null assignments are ignored, so the cached instance and saved copy stay unchanged.
			if (value != null)
			{
				Formation.current = value;
				AppEnvironment.SavePersistent<Formation>(Formation.current, StringTable.igx(-474680929));
			}
		}
	}

	[Singleton]
	private static Formation current;
}
