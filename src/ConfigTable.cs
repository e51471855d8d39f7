/// <summary>
/// Persisted table of entries that is loaded lazily on first read of Current and saved again
/// whenever a non-null table is assigned. A null assignment is ignored. GetEntry returns null for
/// an index below zero or at or past the end, instead of throwing.
/// </summary>
public sealed class ConfigTable
{
    [StringKey("A")]
    public string Name;

    [StringKey("B")]
    public ItemInfo[] Entries;

    [Singleton]
    private static ConfigTable _current;

    public ItemInfo GetEntry(int index)
    {
        ItemInfo entry = null;
        if (index >= 0 && index < Entries.Length)
        {
            entry = Entries[index];
        }
        return entry;
    }

    [Singleton]
    public static ConfigTable Current
    {
        get
        {
            if (_current == null)
            {
                _current = AppEnvironment.LoadPersistent<ConfigTable>(StringTable.Get(-474678952));
            }
            return _current;
        }
        set
        {
            if (value != null)
            {
                _current = value;
                AppEnvironment.SavePersistent<ConfigTable>(_current, StringTable.Get(-474678952));
            }
        }
    }
}
