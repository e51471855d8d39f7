/*
 * Provides a fixed-point position holder, a level and bonus lookup table, and three typed server
 * request classes. LevelTable is read through the static Current property. Current loads the table
 * from persistent storage on first access, and its setter saves any new table it is given. The
 * table's lookups clamp their inputs into the array bounds rather than failing. Each request class
 * only binds a numeric request id and a StringTable key to its request and response types.
 */
using System;
using Mineria.Data;
using Mineria.Network;

#region PositionedEntry

/// <summary>
/// Stores a position once at construction and exposes it through IPositionable; nothing here can
/// change it afterwards.
/// </summary>
public sealed class PositionedEntry : IPositionable
{
    private Fix64Point _position;
    public PositionedEntry(Fix64Point position)
    {
        _position = position;
    }
    public Fix64Point Position
    {
        get { return _position; }
    }
}
#endregion

#region LevelTable

public sealed class LevelTable
{
    [StringKey("A")]
    public string Name;
    [StringKey("B")]
    public ProgressRecord[] Tiers;
    [StringKey("C")]
    public BonusEntry[][] Entries;
    [StringKey("D")]
    public int[][] Counts;
    [StringKey("E")]
    public int[][] Offsets;
    [Singleton]
    private static LevelTable _current;
    /// <summary>
    /// Returns the index of the first tier whose Duration exceeds the experience, or Tiers.Length
    /// if none does. This assumes Durations rise from tier to tier. For Durations 100, 300, 600 and
    /// experience 250, it returns 1.
    /// </summary>
    public int FindTierIndex(long aCurrentEXP)
    {
        int level = 0;
        for (; level < Tiers.Length; level++)
        {
            if (aCurrentEXP < Tiers[level].Duration)
            {
                break;
            }
        }
        return level;
    }
    /// <summary>
    /// Clamps the index into 1..Tiers.Length and then takes the tier before it. With Durations 100,
    /// 300, 600: experience 50 gives Tiers[0], 250 gives Tiers[0] and 1000 gives Tiers[2]. Tiers
    /// must hold at least one entry.
    /// </summary>
    public ProgressRecord GetTier(long aCurrentEXP)
    {
        int index = Math.Min(Tiers.Length, Math.Max(FindTierIndex(aCurrentEXP), 1));
        return Tiers[index - 1];
    }
    public long GetTierThreshold(int level)
    {
        // A level of 0 or less reads the first tier, and a level past the end reads the last tier.
        level = Math.Min(Tiers.Length, Math.Max(level, 1));
        return Tiers[level - 1].Duration;
    }
    /// <summary>
    /// Returns null when classLevel is outside Entries or its row is null. A subLevel below 1 is
    /// treated as 1. A subLevel beyond the row's length falls back to the row's first entry, so a
    /// row of 3 asked for subLevel 5 returns row[0].
    /// </summary>
    public BonusEntry GetEntry(int classLevel, int subLevel)
    {
        BonusEntry result = null;
        if (0 <= classLevel && classLevel < this.Entries.Length)
        {
            subLevel = Math.Max(1, subLevel);
            if (this.Entries[classLevel] != null && subLevel <= Entries[classLevel].Length)
            {
                result = this.Entries[classLevel][subLevel - 1];
            }
            else if (this.Entries[classLevel] != null)
            {
                result = this.Entries[classLevel][0];
            }
        }
        return result;
    }
    public int GetEntryCount(int classLevel)
    {
        int value = 0;
        if (0 <= classLevel && classLevel < this.Entries.Length)
        {
            if (this.Entries[classLevel] != null)
            {
                value = this.Entries[classLevel].Length;
            }
        }
        return value;
    }
    /// <summary>
    /// Adds up SortOrder over the first min(row length, subLevel) entries. For SortOrder values 5,
    /// 7, 9 and subLevel 2 the result is 12. A subLevel of 0 or less returns 0.
    /// </summary>
    public int SumEntryValues(int classLevel, int subLevel)
    {
        int result = 0;
        if (0 <= classLevel && classLevel < this.Entries.Length && this.Entries[classLevel] != null)
        {
            for (int i = 0; i < System.Math.Min(this.Entries[classLevel].Length, subLevel); i++)
            {
                result += this.Entries[classLevel][i].SortOrder;
            }
        }
        return result;
    }
    [Singleton]
    public static LevelTable Current
    {
        // Loads the table lazily from persistent storage under a StringTable key. Every access
        // after the first returns the cached instance.
        get
        {
            if (_current == null)
            {
                _current = AppEnvironment.LoadPersistent<LevelTable>(StringTable.Get(-474682885));
            }
            return _current;
        }
        set
        {
            // A null assignment is ignored. Any other value replaces the cache and is written back
            // under the same key.
            if (value != null)
            {
                _current = value;
                AppEnvironment.SavePersistent<LevelTable>(_current, StringTable.Get(-474682885));
            }
        }
    }
}
#endregion

#region LordQueryRequest

/// <summary>
/// Request types carry no logic of their own: each constructor only passes a fixed request id and a
/// StringTable key to ServerRequest.
/// </summary>
public sealed class LordQueryRequest : ServerRequest<LookupRequest, BaseResponse>
{
    public LordQueryRequest() : base(1203, StringTable.Get(-474687306))
    {
    }
}
#endregion

#region ProfileQueryRequest

public sealed class ProfileQueryRequest : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
    public ProfileQueryRequest() : base(103, StringTable.Get(-474685540))
    {
    }
}
#endregion

#region LordFetchRequest

public sealed class LordFetchRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    public LordFetchRequest() : base(153, StringTable.Get(-474691329))
    {
    }
}
#endregion
