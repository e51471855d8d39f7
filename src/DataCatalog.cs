/*
 * Item catalog loaded from persisted data. It looks items up by key through a dictionary built on
 * first use or through a linear scan. It also collects items by tier for the guild buildings a
 * guild owns on a continent's map. Current loads the shared instance lazily and saves it whenever
 * a new one is assigned.
 */
using System.Collections.Generic;
using SH.Model;
using Mineria.Data;

public sealed class DataCatalog
{
    [StringKey("A")]
    public string Key;
    [StringKey("B")]
    public ItemInfo2[] Items;
    [Singleton]
    Dictionary<string, ItemInfo2> _lookup;

    /// <summary>
    /// Throws on a code not in the catalog; FindTitle is the lookup that tolerates a missing code.
    /// </summary>
    public ItemInfo2 Get(string code)
    {
        if (this._lookup == null)
        {
            // Double-checked locking on this instance means the dictionary is built only once,
            // even under concurrent first calls.
            lock (this)
            {
                if (this._lookup == null)
                {
                    var lookup = new Dictionary<string, ItemInfo2>();
                    for (int i = 0; i < this.Items.Length; ++i)
                    {
                        // Dictionary.Add throws on a duplicate key, so all item keys must be
                        // distinct for the first Get to succeed.
                        lookup.Add(this.Items[i].key, this.Items[i]);
                    }
                    // Publishes the fully built dictionary with a volatile write, so readers that
                    // skip the lock never see a half-filled one.
                    System.Threading.Volatile.Write(ref this._lookup, lookup);
                }
            }
        }
        return this._lookup[code];
    }

    /// <summary>
    /// Checks five building points and appends the items of a tier for each owned point: temple 1,
    /// top-left 2, top-right 3, bottom-right 4, bottom-left 5. Several owned points add several
    /// tiers, and nothing is deduplicated.
    /// </summary>
    public void AddMatchingItems(List<ItemInfo2> ghs, Continent Guild, GuildInfo onwer)
    {
        if (this.IsGuildTile(Guild, Guild.GetTemplePoint(), onwer))
        {
            this.AddItemsOfType(ghs, 1);
        }
        if (this.IsGuildTile(Guild, Guild.GetCitadelTopLeftPoint(), onwer))
        {
            this.AddItemsOfType(ghs, 2);
        }
        if (this.IsGuildTile(Guild, Guild.GetCitadelBottomRightPoint(), onwer))
        {
            this.AddItemsOfType(ghs, 4);
        }
        if (this.IsGuildTile(Guild, Guild.GetCitadelTopRightPoint(), onwer))
        {
            this.AddItemsOfType(ghs, 3);
        }
        if (this.IsGuildTile(Guild, Guild.GetCitadelBottomLeftPoint(), onwer))
        {
            this.AddItemsOfType(ghs, 5);
        }
    }

    /// <summary>
    /// False when the map grid or the point is missing. Coordinates are cast to int, so fractions
    /// are truncated.
    /// </summary>
    bool IsGuildTile(Continent la, Point p, GuildInfo onwer)
    {
        bool result = false;
        if (la.MapGrid != null && p != null)
        {
            var building = la.MapGrid.GetSectionAt((int)p.X, (int)p.Y);
            if (building != null && building.IsOwnedByGuild(onwer))
            {
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// With i equal to -1, every item whose tier is not 0 is added; with any other i, only items of
    /// exactly that tier are added. A null Items adds nothing.
    /// </summary>
    public void AddItemsOfType(List<ItemInfo2> ghs, int i)
    {
        if (this.Items != null)
        {
            foreach (ItemInfo2 m in this.Items)
            {
                if (i != -1)
                {
                } else
                {
                    if (m.tier != 0)
                    {
                        ghs.Add(m);
                    }
                    continue;
                }
                if (m.tier == i)
                {
                    ghs.Add(m);
                }
            }
        }
    }

    /// <summary>
    /// Like Get, but a code missing from the catalog gives null.
    /// </summary>
    public ItemInfo2 FindTitle(string code)
    {
        ItemInfo2 item = null;
        // The scan stops at the first match, so with repeated keys the earliest item wins.
        for (int i = 0; i < this.Items.Length; ++i)
        {
            if (this.Items[i].key == code)
            {
                item = this.Items[i];
                break;
            }
        }
        return item;
    }

    [Singleton]
    public static DataCatalog Current
    {
        get
        {
            if (_current == null)
            {
                // Loaded from persistent storage on first read, then served from the cached field.
                _current = AppEnvironment.LoadPersistent<DataCatalog>(StringTable.igx(-474689251));
            }
            return _current;
        }
        set
        {
            // Null is ignored; any other value replaces the cache and is saved right away.
            if (value != null)
            {
                _current = value;
                AppEnvironment.SavePersistent<DataCatalog>(_current, StringTable.igx(-474689251));
            }
        }
    }
    [Singleton]
    static DataCatalog _current;
}
