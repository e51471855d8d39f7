/// <summary>
/// Holds a name, an id list and code entries under one-letter keys. Its single shared instance
/// loads from persistent storage on first read and is saved whenever a non-null value is assigned;
/// null assignments are ignored.
/// </summary>
public sealed class ServerConfig
{
    [StringKey("A")]
    public string name;

    [StringKey("B")]
    public int[] ids;

    [StringKey("C")]
    public CodeEntry[] rules;

    [Singleton]
    private static ServerConfig _current;

    [Singleton]
    public static ServerConfig Current
    {
        get
        {
            if (_current == null)
            {
                _current = AppEnvironment.LoadPersistent<ServerConfig>(StringTable.Get(-474683019));
            }
            return _current;
        }
        set
        {
            if (value != null)
            {
                _current = value;
                AppEnvironment.SavePersistent<ServerConfig>(_current, StringTable.Get(-474683019));
            }
        }
    }
}
