/// <summary>
/// Serialized catalog of city bonuses, kept as a persisted singleton. Current loads it from
/// persistent storage on first read, and its setter both replaces and saves the instance.
/// </summary>
public sealed class BonusCatalog
{
    [StringKey("A")]
    public string code;

    [StringKey("B")]
    public CityBonus[] entries;

    /// <summary>
    /// The entry with this bonus id, or null.
    /// </summary>
    public CityBonus GetByID(int bonusId)
    {
        CityBonus lResult = null;
        if (entries != null)
        {
            // Linear scan in array order, so with duplicate ids the earliest entry wins; null
            // slots are skipped.
            for (int i = 0; i < entries.Length; i++)
            {
                if (entries[i] != null && entries[i].BonusId == bonusId)
                {
                    lResult = entries[i];
                    break;
                }
            }
        }
        return lResult;
    }

    public CityBonus GetEntry(int _index)
    {
        CityBonus lResult = null;
        if(_index < entries.Length)
        {
            lResult = entries[_index];
        }
        return lResult;
    }

    [Singleton]
    private static BonusCatalog current;

	[Singleton]
	public static BonusCatalog Current
	{
		get
        {
            if(current == null)
            {
				current = AppEnvironment.LoadPersistent<BonusCatalog>(StringTable.GetString(-474678974));
            }
            return current;
		}
		set
        {
            // Null assignments are ignored, so the cached instance and the saved copy stay
            // unchanged.
            if (value != null)
            {
				current = value;
				AppEnvironment.SavePersistent(current, StringTable.GetString(-474678974));
            }
        }
    }
}
