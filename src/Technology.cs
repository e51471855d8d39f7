/*
 * Technology record whose fields are read by StringKey letter; its properties derive flags,
 * display text, the bonus value and the troop level the technology unlocks. A secret technology
 * hides its name and swaps its icon. The description compares this level's bonus with the previous
 * level's bonus, looked up through UnitLayoutData.
 */
using System;

/// <summary>
/// Object containing details about a technology.
/// </summary>
public sealed class Technology
{
    #region Fields

    [StringKey("A")]
    public int techId;

    [StringKey("B")]
    public int bonusTypeId;

    [StringKey("C")]
    public string nameKey;

    [StringKey("D")]
    public string descriptionKey;

    [StringKey("E")]
    public string iconName;

    [StringKey("F")]
    public ResourceCost category;

    [StringKey("G")]
    public IntPair[] prerequisites;

    [StringKey("H")]
    public PositionPair bonus;

    [StringKey("I")]
    public int level;

    /// <summary>
    /// Bit 1 marks disabled, bit 2 secret and bit 4 faction war; a value of 6 is secret and faction
    /// war.
    /// </summary>
    [StringKey("J")]
    public int flags;

    #endregion

    #region Properties

    [Singleton]
    public bool IsDisabled
    {
        get { return (flags & 1) > 0; }
    }

    [Singleton]
    public bool IsSecret
    {
        get { return (flags & 2) > 0; }
    }

    [Singleton]
    public bool IsFactionWarTechnology
    {
        get { return (flags & 4) > 0; }
    }

    [Singleton]
    public float BonusValue
    {
        // The sum is in thousandths: a MinValue of 1500 plus an Amount of 500 gives 2.0.
        get { return (bonus.MinValue + CityBonus.GetBonus(bonusTypeId).Amount) / 1000f; }
    }

    [Singleton]
    public string Icon
    {
        get { return IsSecret ? StringTable.Get(-474689225) : iconName; }
    }

    [Singleton]
    public string Name
    {
        get { return IsSecret ? string.Empty : Localization.Get(nameKey); }
    }

    [Singleton]
    public string Description
    {
        get
        {
            float increase = BonusValue;
            if (level > 1)
            {
                // At level 1 the increase is the whole value; at higher levels the previous
                // level's value is subtracted.
                increase -= UnitLayoutData.Current.GetUnit(techId, level - 1).BonusValue;
            }
            // Format arguments are {0} the bonus name, {1} the total value and {2} the increase.
            return string.Format(Localization.Get(descriptionKey), CityBonus.GetBonus(bonusTypeId).Name, BonusValue, increase);
        }
    }

    [Singleton]
    public bool IsTroopLevelTech
    {
        get { return TargetTroopInfo != null; }
    }

    [Singleton]
    public UnitData TargetTroopInfo
    {
        get
        {
            UnitData target = null;
            if (LevelTable2.Current != null && LevelTable2.Current.Levels != null)
            {
                for (int i = 0; i < LevelTable2.Current.Levels.Length; i++)
                {
                    // Takes the first level-1 unit whose stateId matches bonusTypeId and returns
                    // that unit at level MinValue / 1000 with integer division, so 2500 gives
                    // level 2; the result is null when nothing matches.
                    UnitData unit = LevelTable2.Current.GetLevel(i, 1);
                    if (unit != null && unit.stateId == bonusTypeId)
                    {
                        target = LevelTable2.Current.GetLevel(unit.unitId, bonus.MinValue / 1000);
                        break;
                    }
                }
            }
            return target;
        }
    }

    #endregion

    #region Methods

    [Singleton]
    public bool IsAvailableFor(Continent continent)
    {
        bool isAvailable = false;
        if (IsFactionWarTechnology && continent.Details.CheckFactionWarTechnology)
        {
            // Reads the player's current continent, not the argument; a jot of -1 or 0 makes the
            // technology available, and any other value does not.
            switch (Player.Current.Continent.Details.jot)
            {
                case -1:
                case 0:
                    isAvailable = true;
                    break;
            }
        }
        return isAvailable;
    }

    #endregion
}
