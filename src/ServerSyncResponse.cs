/*
 * Carries one server sync payload as fields deserialized under short string keys, from timestamps
 * and schedules to map, city, army and item data. Its getters return Level or StartTime as stored,
 * with no conversion.
 */
using System;
using Mineria.Network;
using SH.Model;

public sealed class ServerSyncResponse : BaseResponse
{
    [StringKey("A")]
    public long Timestamp;

    [StringKey("B")]
    public DateTime StartTime;

    [StringKey("C")]
    public string Token;

    [StringKey("F")]
    public int Flags;

    [StringKey("G")]
    public GuildInfo Guild;

    [StringKey("H")]
    public Guild Reward;

    [StringKey("I")]
    public int Level;

    [StringKey("J")]
    public string Title;

    [StringKey("K")]
    public DateTime[] Schedule;

    [StringKey("L")]
    public DateTime[] Deadlines;

    [StringKey("M")]
    public MapCell Cell;

    [StringKey("O")]
    public CityBase Inventory;

    [StringKey("P")]
    public MailMessage Shop;

    [StringKey("Q")]
    public ArmyData Alliance;

    [StringKey("R")]
    public GiftOffer[] Units;

    [StringKey("S")]
    public long Gold;

    [StringKey("T")]
    public DateTime[] Events;

    [StringKey("U")]
    public ArmyResponse Map;

    [StringKey("V")]
    public MapCellResponse Profile;

    [StringKey("W")]
    public GiftOffer[] Reinforcements;

    [StringKey("X")]
    public string[] Messages;

    [StringKey("Y")]
    public QuestLog Research;

    [StringKey("Z")]
    public Item[] Items;

    [StringKey("AA")]
    public RecordEntry Buildings;

    [StringKey("AB")]
    public CityData Market;

    [StringKey("AC")]
    public MapCell TargetCell;

    [StringKey("AD")]
    public ChatMessageData[] Battles;

    public int GetCurrentLevel()
    {
        return this.Level;
    }

    public int GetLevelValue()
    {
        return this.Level;
    }

    public DateTime GetStartTime()
    {
        return this.StartTime;
    }

    /// <summary>
    /// Returns StartTime without converting it.
    /// </summary>
    public DateTime GetStartTimeUtc()
    {
        return this.StartTime;
    }

    /// <summary>
    /// Returns StartTime, the same value as GetStartTime.
    /// </summary>
    public DateTime GetEndTime()
    {
        return this.StartTime;
    }
}
