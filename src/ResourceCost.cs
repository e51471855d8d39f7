using System;
using SH.Model;
using Mineria.Data;

public sealed class ResourceCost : CloneableObject
{
    [StringKey("A")]
    public long Crystal;
    [StringKey("B")]
    public long Mithril;
    [StringKey("C")]
    public long Tokens;
    [StringKey("D")]
    public long Bonus;
    [StringKey("E")]
    public long Reward;
    [StringKey("F")]
    public long Gold;
    [StringKey("G")]
    public long FixedCost;
    [StringKey("H")]
    public int MinimumLevel;

    public ResourceCost Scale(float discount, float discountExpect)
    {
        var cost = new ResourceCost();
        if (this.Crystal > 0)
        {
            cost.Crystal = (long)Math.Max(1.0, Math.Round(this.Crystal*discount));
        }
        if (this.Mithril > 0)
        {
            cost.Mithril = (long)Math.Max(1.0, Math.Round(this.Mithril*discount));
        }
        if (this.Gold > 0)
        {
            cost.Gold = (long)Math.Max(1.0, Math.Round(this.Gold*discount));
        }
        if (this.Tokens > 0)
        {
            cost.Tokens = (long)Math.Max(1.0, Math.Round(this.Tokens*discountExpect));
        }
        return cost;
    }

    public ResourceLoot ComputeShortfall(CityBase foundation)
    {
        ResourceLoot cost = new ResourceLoot();
        if (foundation.CrystalAvailable < this.Crystal)
        {
            cost.Crystal = this.Crystal - foundation.CrystalAvailable;
        }
        if (foundation.MithrilAvailable < this.Mithril)
        {
            cost.Mithril = this.Mithril - foundation.MithrilAvailable;
        }
        if (foundation.GoldAvailable < this.Gold)
        {
            cost.Gold = this.Gold - foundation.GoldAvailable;
        }
        return cost;
    }

    public double ComputeCostValue(CityBase foundation)
    {
        double value = 0d;
        if (foundation.CrystalAvailable < this.Crystal)
        {
            value += GeometryUtil.InterpolateCurve(GameSettings2.Current.ResourceTiers, this.Crystal - foundation.CrystalAvailable);
        }
        if (foundation.MithrilAvailable < this.Mithril)
        {
            value += GeometryUtil.InterpolateCurve(GameSettings2.Current.MarchTiers, this.Mithril - foundation.MithrilAvailable);
        }
        if (foundation.GoldAvailable < this.Gold)
        {
            value += GeometryUtil.InterpolateCurve(GameSettings2.Current.ScoutTiers, this.Gold - foundation.GoldAvailable);
        }
        return value;
    }

    public double ComputeTotalValue(CityBase foundation)
    {
        return this.ComputeCostValue(foundation) + this.FixedCost + ItemCatalog.Current.GetPrice(this.Tokens);
    }

    [Singleton] public long lrp { get { return Crystal; } set { Crystal = value; } }
    [Singleton] public long CostCrystal { get { return Crystal; } set { Crystal = value; } }
    [Singleton] public long CrystalCost { get { return Crystal; } }
    [Singleton] public long FoodCost { get { return Crystal; } }
    [Singleton] public long crystal { get { return Crystal; } set { Crystal = value; } }
    [Singleton] public long lrq { get { return Mithril; } set { Mithril = value; } }
    [Singleton] public long CostMithril { get { return Mithril; } set { Mithril = value; } }
    [Singleton] public long MithrilCost { get { return Mithril; } }
    [Singleton] public long LumberCost { get { return Mithril; } }
    [Singleton] public long mithril { get { return Mithril; } set { Mithril = value; } }
    /// <summary>Time in seconds; for troops it is also the energy cost.</summary>
    [Singleton] public long lrr { get { return Tokens; } set { Tokens = value; } }
    [Singleton] public long CostTime { get { return Tokens; } set { Tokens = value; } }
    [Singleton] public long Time { get { return Tokens; } set { Tokens = value; } }
    [Singleton] public long ConstructionSeconds { get { return Tokens; } }
    [Singleton] public long ResearchSeconds { get { return Tokens; } }
    [Singleton] public long Duration { get { return Tokens; } }
    [Singleton] public long TrainTime { get { return Tokens; } }
    [Singleton] public long energy { get { return Tokens; } set { Tokens = value; } }
    [Singleton] public long Energy { get { return Tokens; } set { Tokens = value; } }
    /// <summary>Required building type (-1: lord level).</summary>
    [Singleton] public long lrs { get { return Bonus; } }
    [Singleton] public long Dependency { get { return Bonus; } }
    [Singleton] public long RequiredBuildingType { get { return Bonus; } }
    [Singleton] public long RequirementKey { get { return Bonus; } }
    [Singleton] public long RequiredBuilding { get { return Bonus; } }
    [Singleton] public long category { get { return Bonus; } }
    /// <summary>Required level of that building.</summary>
    [Singleton] public long lrt { get { return Reward; } }
    [Singleton] public long DependencyLevel { get { return Reward; } }
    [Singleton] public long RequiredLevel { get { return Reward; } }
    [Singleton] public long RequiredBuildingLevel { get { return Reward; } }
    [Singleton] public long RequirementValue { get { return Reward; } }
    [Singleton] public long lru { get { return Gold; } set { Gold = value; } }
    [Singleton] public long CostGold { get { return Gold; } set { Gold = value; } }
    [Singleton] public long GoldCost { get { return Gold; } }
    [Singleton] public long gold { get { return Gold; } set { Gold = value; } }
    [Singleton] public long lrv { get { return FixedCost; } }
    [Singleton] public long GemCost { get { return FixedCost; } }
    /// <summary>Space units.</summary>
    [Singleton] public int lrw { get { return MinimumLevel; } }
    [Singleton] public int Level { get { return MinimumLevel; } }
    [Singleton] public int Experience { get { return MinimumLevel; } }

    public ResourceCost GetCopyWithRatio(float discount, float discountExpect) { return Scale(discount, discountExpect); }
    public ResourceCost SelectiveTrainingCost(float discount, float discountExpect) { return Scale(discount, discountExpect); }
    public ResourceCost lrx(float discount, float discountExpect) { return Scale(discount, discountExpect); }
    public ResourceLoot lrx(CityBase foundation) { return ComputeShortfall(foundation); }
    public double oez(CityBase foundation) { return ComputeCostValue(foundation); }
    public double GetCost(CityBase foundation) { return ComputeCostValue(foundation); }
    public double lry(CityBase foundation) { return ComputeTotalValue(foundation); }
    public double GetUpgradeSpeedUpCost(CityBase foundation) { return ComputeTotalValue(foundation); }
    public double GetGemCost(CityBase foundation) { return ComputeTotalValue(foundation); }
}
