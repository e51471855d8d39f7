/*
 * Declares three serialized models whose fields map to short string keys through StringKey
 * attributes. The first is a text template whose display text is computed from its fields. The
 * other two are network responses: a map cell reply and a full state sync. Each response derives
 * from BaseResponse and only declares the keyed fields.
 */
using System;

/// <summary>
/// Holds raw template strings together with the numbers fed into them. Name and Description are
/// rebuilt on every read, so changing Amount or Level changes them at once.
/// </summary>
public sealed class TextTemplate
{
    [StringKey("A")]
    public String Key;
    [StringKey("B")]
    public String NameTemplate;
    [StringKey("C")]
    public String DescriptionTemplate;
    [StringKey("D")]
    public String Icon;
    [StringKey("E")]
    public Int32 Level;
    [StringKey("F")]
    public String Category;
    [StringKey("G")]
    public Int32 Amount;
    [StringKey("H")]
    public Int32 Maximum;
    [StringKey("I")]
    public Int32 Duration;

    /// <summary>
    /// Another name of Maximum: 1 marks a milestone reward, 2 the joining reward.
    /// </summary>
    [Singleton]
    public Int32 RewardType
    {
        get { return Maximum; }
    }

    [Singleton]
    public String Name
    {
        get
        {
            // Amount is argument 0 and Level argument 1 in the array passed to FormatLocalized.
            // Description below uses the same order, so both templates must place their
            // placeholders to match.
            return TextHelper.FormatLocalized(NameTemplate, new object[] { Amount, Level });
        }
    }
    [Singleton]
    public String Description
    {
        get
        {
            return TextHelper.FormatLocalized(DescriptionTemplate, new object[] { Amount, Level });
        }
    }

}

/// <summary>
/// RelocationDialog reads Event.Counts, indexed by faction, and Event.Timestamp from this reply.
/// </summary>
public sealed class MapCellResponse2 : Mineria.Network.BaseResponse
{
    [StringKey("A")]
    public MapSector Sender;
    [StringKey("B")]
    public CityBase Route;
    [StringKey("C")]
    public Player Player;
    [StringKey("D")]
    public ReportLoot Army;
    [StringKey("E")]
    public ContinentMap2 Resources;
    [StringKey("F")]
    public SH.Model.MapCell Cell;
    [StringKey("G")]
    public Int64 Timestamp;
    [StringKey("H")]
    public TimedMessage[] Reinforcements;
    [StringKey("I")]
    public ReportSnapshot Event;
}

/// <summary>
/// Carries the whole client state under keys A to M, then O to AC, then ZZ. No field uses key N.
/// </summary>
public sealed class FullSyncResponse : Mineria.Network.BaseResponse
{
    [StringKey("A")]
    public ProfileInfo Buildings;
    [StringKey("B")]
    public TimedMarker Research;
    [StringKey("C")]
    public FormationTable Troops;
    [StringKey("D")]
    public WorldMap Heroes;
    [StringKey("E")]
    public CatalogData Items;
    [StringKey("F")]
    public TerrainLookup Alliance;
    [StringKey("G")]
    public LevelTable2 Map;
    [StringKey("H")]
    public Formation Quests;
    [StringKey("I")]
    public ConfigTable Shop;
    [StringKey("J")]
    public ItemCatalog Mail;
    [StringKey("K")]
    public ShopOffers Friends;
    [StringKey("L")]
    public InventoryData Events;
    [StringKey("M")]
    public ServerConfig Tutorial;
    [StringKey("O")]
    public UnitLayoutData Stats;
    [StringKey("P")]
    public BonusCatalog Rankings;
    [StringKey("Q")]
    public Int32[] Flags;
    [StringKey("R")]
    public DataCatalog Vip;
    [StringKey("S")]
    public GameSettings2 GameState;
    [StringKey("T")]
    public BlogInfo Settings;
    [StringKey("U")]
    public String ServerMessage;
    [StringKey("V")]
    public Int32 Version;
    [StringKey("W")]
    public SymbolTable Market;
    [StringKey("X")]
    public EventRewardSet Chat;
    [StringKey("Y")]
    public TriggerConfig Battles;
    [StringKey("Z")]
    public TextTable Rewards;
    /// <summary>
    /// The field initializer sets -8 at construction, so the response holds -8 until another value
    /// is assigned.
    /// </summary>
    [StringKey("AA")]
    public Int32 TimeZoneOffset = -8;
    [StringKey("AB")]
    public LevelTable Season;
    [StringKey("AC")]
    public ItemGrid Notice;
    [StringKey("ZZ")]
    public ContinentDetails Reconnect;
}
