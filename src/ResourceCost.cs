/*
 * Serialized cost of an action in several resources. It can make a discounted copy and compare
 * itself with a city's stock, giving either the missing amounts or a single weighted value for
 * them. The total value adds a fixed part and the price of the token amount on top of that
 * weighted shortfall.
 */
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

    /// <summary>
    /// Only Crystal, Mithril, Gold and Tokens are carried over, and any other field of the copy
    /// stays 0. Positive amounts never drop below 1: 3 times 0.1 rounds to 0 and then becomes 1.
    /// Math.Round rounds halves to the even neighbour, so 2.5 becomes 2.
    /// </summary>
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
            // Tokens use their own factor, discountExpect, in place of discount.
            cost.Tokens = (long)Math.Max(1.0, Math.Round(this.Tokens*discountExpect));
        }
        return cost;
    }

    /// <summary>
    /// Each resource gets the amount still missing, and 0 when the city holds enough.
    /// </summary>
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

    /// <summary>
    /// Each shortfall is mapped through its own tier curve and the results are added; resources the
    /// city covers add 0.
    /// </summary>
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
        // The token price is added whatever the city holds, since tokens do not take part in the
        // shortfall.
        return this.ComputeCostValue(foundation) + this.FixedCost + ItemCatalog.Current.GetPrice(this.Tokens);
    }
}
