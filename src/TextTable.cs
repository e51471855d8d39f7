/*
 * Persisted table of entries keyed by code. The table is loaded lazily through Current and saved
 * whenever a non-null table is assigned. FindEntry builds a code-to-entry dictionary once, on
 * first use, and LookupText reads an entry's title through it.
 */
using System.Collections.Generic;

public sealed class TextTable
{
    public static string LookupText(string kindId)
    {
        string text = null;
        // Returns null both when no table can be loaded and when no entry has that code.
        if (Current != null)
        {
            var oneObj = Current.FindEntry(kindId);
            if(oneObj != null)
            {
                text = oneObj.Title;
            }
        }
        return text;
    }

	[StringKey("A")]
	public string Name;

	[StringKey("B")]
	public ArmyTag[] Entries;

    /// <summary>
    /// Stays null until the first FindEntry call, then holds every entry by its code.
    /// </summary>
    private Dictionary<string, ArmyTag> _easyAccess;

    [Singleton]
    private static TextTable _current;

    public ArmyTag FindEntry(string kind)
    {
        {
            // Double-checked lock that builds the index once and publishes it only when filled. A
            // duplicate Code makes Dictionary.Add throw, and the index is then left unset.
            if (_easyAccess == null)
            {
                // The table object itself is the lock, so only one thread builds the index.
                lock (this)
                {
                    if (_easyAccess == null)
                    {
                        var easyAccess = new Dictionary<string, ArmyTag>();
                        for (int i = 0; i < Entries.Length; ++i)
                        {
                            easyAccess.Add(Entries[i].Code, Entries[i]);
                        }
                        System.Threading.Volatile.Write(ref _easyAccess, easyAccess);
                    }
                }
            }
            ArmyTag entry;
            // A missing code leaves entry as null. A null key makes Dictionary.TryGetValue throw
            // an ArgumentNullException.
            _easyAccess.TryGetValue(kind, out entry);
            return entry;
        }
    }

    [Singleton]
    public static TextTable Current
    {
        get
        {
            if (_current == null)
            {
                _current = AppEnvironment.LoadPersistent<TextTable>(StringTable.Get(-474682516));
            }
            return _current;
        }
        set
        {
            // A null assignment is ignored, so neither the cached table nor the saved copy
            // changes.
            if (value != null)
            {
                _current = value;
                AppEnvironment.SavePersistent<TextTable>(_current, StringTable.Get(-474682516));
            }
        }
    }
}
