/*
 * Holds one battle unit as a record serialized under short string keys. It adds read-only
 * properties derived from the raw fields, and a Clone that also copies each troop.
 */
using System;
using Mineria.Data;

public sealed class BattleUnit : ICloneable
{
    [StringKey("A")]
    public int UnitId;

    [StringKey("B")]
    public long PowerRaw;

    [StringKey("C")]
    public int Attack;

    [StringKey("D")]
    public int Defense;

    [StringKey("E")]
    public int UnitKind;

    [StringKey("F")]
    public int Speed;

    [StringKey("G")]
    public int Health;

    [StringKey("H")]
    public int MaxHealth;

    [StringKey("I")]
    public string DisplayName;

    [StringKey("K")]
    public int Range;

    [StringKey("L")]
    public int AttackFlags;

    [StringKey("O")]
    public SH.Model.Troop[] Troops;

    [StringKey("U")]
    public int Slot;

    [StringKey("V")]
    public int Tier;

    [Singleton]
    public Fix64 Power
    {
        get
        {
            // PowerRaw is stored scaled by 1000, so a raw 12500 yields a Power of 12.5 as a Fix64.
            return (Fix64)this.PowerRaw / (Fix64)1000;
        }
    }

    [Singleton]
    public bool IsArea
    {
        get
        {
            return this.UnitKind == 5;
        }
    }

    [Singleton]
    public bool IsSummon
    {
        get
        {
            return this.UnitKind == 6;
        }
    }

    [Singleton]
    public bool IsSequential
    {
        get
        {
            return this.UnitKind == 7;
        }
    }

    [Singleton]
    public bool HasSecondaryAttack
    {
        get
        {
            // Tests only the bit with value 2, so AttackFlags 3 gives true and AttackFlags 1 gives
            // false.
            return (this.AttackFlags & 2) > 0;
        }
    }

    public object Clone()
    {
        // MemberwiseClone copies fields shallowly, so without the loop below the clone would share
        // the same Troops array. A null Troops stays null in the clone.
        BattleUnit clone = (BattleUnit)base.MemberwiseClone();
        if (this.Troops != null)
        {
            clone.Troops = new SH.Model.Troop[this.Troops.Length];
            for (int i = 0; i < this.Troops.Length; i++)
            {
                clone.Troops[i] = ResourceHelper.CloneValue<SH.Model.Troop>(this.Troops[i]);
            }
        }
        return clone;
    }
}
