/*
 * Describes one map object entry: keyed data fields plus read-only properties that derive flags,
 * titles, scale and a shape mask from them, and a static lookup into the current terrain table by
 * country and one-based location.
 */
using System;

public sealed class MapObject
{
    [StringKey("A")] public int Category;
    [StringKey("B")] public int Dimension;
    [StringKey("C")] public string NameKey;
    [StringKey("D")] public PrefabEntry ViewInfo;
    [StringKey("F")] public int Flags;
    [StringKey("G")] public int Level;
    [StringKey("H")] public int[] ShapeCells;
    [StringKey("I")] public byte TerrainType;
    [StringKey("K")] public long Value;
    [StringKey("L")] public int SelectionExtent;
    [StringKey("M")] public int Subtype;
    [StringKey("N")] public string OwnerTitleKey;
    [StringKey("O")] public string RegionTitleKey;
    [StringKey("P")] public string IconKey;
    [StringKey("Q")] public string NpcIconPath;
    [StringKey("S")] public int Rank;
    [StringKey("R")] public int MaxStack = 32;

    [Singleton] public int SelectionSize { get { return SelectionExtent; } }
    [Singleton] public int DecalType { get { return SelectionExtent; } }
    /// <summary>
    /// Category 8 with Subtype 3, 2 or 1 gives temple, citadel or fortress respectively.
    /// </summary>
    [Singleton] public bool IsTemple { get { return Category == 8 && Subtype == 3; } }
    [Singleton] public bool IsCitadel { get { return Category == 8 && Subtype == 2; } }
    [Singleton] public bool IsFortress { get { return Category == 8 && Subtype == 1; } }
    [Singleton] public string TempleOwnerTitle
    {
        get
        {
            // Starts from the generic key; only a temple or citadel replaces it, so fortresses and
            // every other object keep the default.
            var ownerTitle = Localization.Get("Temple_Owned");
            if (IsTemple)
                ownerTitle = Localization.Get("Temple_Ruled");
            else if (IsCitadel)
                ownerTitle = Localization.Get("Citadel_Owned");
            return ownerTitle;
        }
    }

    [Singleton] public string TempleRegionTitle
    {
        get
        {
            var temple = Localization.Get("Temple_Area");
            if (IsTemple)
                temple = Localization.Get("Temple_Kingdom");
            else if (IsCitadel)
                temple = Localization.Get("Citadel_Region");
            return temple;
        }
    }

    [Singleton] public long TempleTroopCap
    {
        get
        {
            var cap = Convert.ToInt64(0);
            // Objects outside category 8 get 0; otherwise the tier value for Level is read from
            // PremiumCosts.
            if (Category == 8)
                cap = GameSettings2.GetTierValue(GameSettings2.Current.PremiumCosts, Level);
            return cap;
        }
    }
    /// <summary>
    /// Half of zoom multiplier times view scale, e.g. zoom 2 and scale 1.5 give 1.5.
    /// </summary>
    [Singleton] public float ViewScale { get { return GameSettings2.Current.ZoomMultiplier * ViewInfo.Scale / 2f; } }

    [Singleton] public string Name { get { return Localization.Get(NameKey); } }
    /// <summary>
    /// Flags packs several fields: bits 0 to 2 give Kind, bit 3 set means not selectable, bit 8 set
    /// means perishable; e.g. Flags 0x10D gives Kind 5, not selectable, perishable.
    /// </summary>
    [Singleton] public int Kind { get { return (Flags & 0x07); } }
    [Singleton] public bool IsTerrain { get { return TerrainType > 10; } }
    [Singleton] public bool IsSelectable { get { return (Flags & 0x8) == 0; } }
    [Singleton] public bool IsPerishable { get { return (Flags & 0x100) > 0; } }

    /// <summary>
    /// Builds a new Dimension by Dimension grid on every read, from row-major cells where positive
    /// values become set bits; null when no cells are stored.
    /// </summary>
    [Singleton] public BitGrid ShapeMask { get { return ShapeCells != null ? BitGrid.FromIntArray(Dimension, Dimension, ShapeCells) : null; } }

    [Singleton] public string NPC_Icon { get { return string.IsNullOrEmpty(NpcIconPath) ? "TempMerc_Level1" : NpcIconPath; } }

    public static MapObject FindByIndex(int country, int locationId)
    {
        MapObject temple = null;
        if (0 <= country && country < TerrainLookup.Current.Terrains.Length)
        {
            // Clamps the one-based locationId into 1 to row length, so 0 reads the first entry and
            // 9 on a five-entry row reads the fifth; a country outside the table returns null.
            locationId = Math.Max(1, Math.Min(locationId, TerrainLookup.Current.Terrains[country].Length));
            temple = TerrainLookup.Current.Terrains[country][locationId - 1];
        }
        return temple;
    }
}
