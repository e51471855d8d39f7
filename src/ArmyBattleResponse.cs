/*
 * Data-only reply for an army battle action. Each public field travels under the short key in its
 * StringKey attribute. The class adds nothing beyond BaseResponse.
 */
using SH.Model;
using Mineria.Network;

public sealed class ArmyBattleResponse : BaseResponse
{
    // Fields
    [StringKey("A")]public Army ArmyData;
    [StringKey("B")]public CityBase HeroData;
    /// <summary>
    /// TroopCounts, WoundedCounts and ReinforcementCounts are separate arrays; nothing in this
    /// class ties their lengths to each other or to ArmyData.
    /// </summary>
    [StringKey("C")]public int[] TroopCounts;
    [StringKey("D")]public int[] WoundedCounts;
    [StringKey("E")]public LevelTable2 LootData;
    [StringKey("F")]public FormationTable LootResources;
    [StringKey("G")]public LevelTable2 BonusLoot;
    [StringKey("H")]public FormationTable BonusResources;
    [StringKey("I")]public int TravelTime;
    [StringKey("J")]public int ReturnTime;
    [StringKey("K")]public int MarchId;
    [StringKey("L")]public bool IsVictory;
    [StringKey("M")]public float MoraleBonus;
    [StringKey("N")]public int[] ReinforcementCounts;
    [StringKey("O")]public int Status;
}
