using System;

/// <summary>
/// Player data stored locally between sessions.
/// </summary>
public sealed class PlayerSaveData
{
    [StringKey("ID")]
    public string Id;

    [StringKey("A")]
    public DateTime LastUpdated;

    [StringKey("B")]
    public RankGroup Resources;

    [StringKey("C")]
    public MapCellResponse2 Buildings;

    [StringKey("D")]
    public int Gold;

    [StringKey("E")]
    public int Wood;

    [StringKey("F")]
    public PlayerResources Army;

    [StringKey("G")]
    public LevelTable2 Position;

    [StringKey("H")]
    public FormationTable Research;

    [StringKey("I")]
    public LevelTable2 Destination;

    [StringKey("J")]
    public FormationTable Queue;

    [StringKey("K")]
    public int[] Troops;

    [StringKey("L")]
    public int[] Garrison;

    [StringKey("M")]
    public int Level;

    [StringKey("O")]
    public int Experience;

    [StringKey("P")]
    public int Rank;

    [StringKey("Q")]
    public float Morale;

    [StringKey("R")]
    public int[] Flags;

    [StringKey("S")]
    public int Version;

    /// <summary>
    /// Stores this data under its id.
    /// </summary>
    public void Save()
    {
        // The storage key is a fixed prefix plus the Id, so each player id has its own entry. A
        // null Id gives just the prefix.
        AppEnvironment.SaveTemporary<PlayerSaveData>(this, StringTable.igx(-474681458) + Id);
    }

    /// <summary>
    /// Loads the data stored under the given id.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>The stored data.</returns>
    public static PlayerSaveData Load(string id)
    {
        return AppEnvironment.LoadTemporary<PlayerSaveData>(StringTable.igx(-474681458) + id);
    }
} // End of class: PlayerSaveData
