using Mineria.Data;
using System;

/// <summary>
/// Represents an entry for a technology in the player's database.
/// </summary>
public sealed class BuildingSlot : ObservableEntity
{
    /// <summary>
    /// Holds the index of the technology.
    /// </summary>
    [StringKey("A")]
    public int BuildingId;

    /// <summary>
    /// Holds the current level of the technology the player has researched.
    /// </summary>
    [Singleton]
    private int level;

    /// <summary>
    /// Holds the index of the action the player could take on this
    /// research.
    /// </summary>
    [Singleton]
    private int action;

    /// <summary>
    /// Holds the time this technology is scheduled to be done with.
    /// </summary>
    [Singleton]
    private DateTime upgradeTime;

    /// <summary>
    /// Holds the help request value for the research.
    /// </summary>
    [Singleton]
    private int helpRequest;

    /// <summary>
    /// Holds the time that is remaining on this tech.
    /// </summary>
    [Singleton]
    private TimeSpan researchTime;

    /// <summary>
    /// Holds the level of the technology that has been achieved so far.
    /// </summary>
    [StringKey("B")]
    public int Level
    {
        get { return level; }
        set { _SetProperty(StringTable.igx(-474622568), ref level, value); }
    }

    /// <summary>
    /// Holds the current state of this technology.
    /// </summary>
    [StringKey("C")]
    public int State
    {
        get { return action; }
        set { _SetProperty(StringTable.igx(-474635800), ref action, value); }
    }

    /// <summary>
    /// Holds the time this technology is scheduled to be done.
    /// </summary>
    [StringKey("D")]
    public DateTime UpgradeReady
    {
        get { return upgradeTime; }
        set { _SetProperty(StringTable.igx(-474678954), ref upgradeTime, value); }
    }
    
    /// <summary>
    /// Holds the help request value for the research.
    /// </summary>
    [StringKey("E")]
    public int HelpRequest
    {
        get { return helpRequest; }
        set { _SetProperty(StringTable.igx(-474679029), ref helpRequest, value);}
    }

    /// <summary>
    /// Gets a boolean value indicating whether guild help is available
    /// for the current research.
    /// </summary>
    [Singleton]
    public bool IsGuildHelpAvailable
    {
        get
        {
            // Guild help is offered only while the player has help available and the recorded help
            // request value does not exceed the current level; equal values still count as
            // available.
            return (Player.Current.IsGuildHelpAvailable && HelpRequest <= Level);
        }
    }
    
    /// <summary>
    /// Holds the time that is remaining in the current research.
    /// </summary>
    [Singleton]
    public TimeSpan ResearchTime
    {
        get { return researchTime; }
    }

    /// <summary>
    /// Updates the research time for this tech.
    /// </summary>
    /// <param name="serverTime">The time at the server.</param>
    public void UpdateResearchTime(DateTime serverTime)
    {
        // Clamped at zero so a research whose ready time has already passed reports no time left
        // instead of a negative span, for example ready at 10:00:05 and server time 10:00:08 gives
        // 0 seconds rather than -3.
        _SetProperty(StringTable.igx(-474651134), ref researchTime, TimeSpan.FromSeconds(Math.Max(0d, (UpgradeReady - serverTime).TotalSeconds)));
    }

    /// <summary>
    /// Returns the Technology object for the current level of this
    /// technology.
    /// </summary>
    [Singleton]
    public Technology Info
    {
        get
        {
            return UnitLayoutData.Current.GetUnit(BuildingId, Level);
        }
    }

    /// <summary>
    /// Returns the max level of this technology
    /// </summary>
    [Singleton]
    public int MaxLevel
    {
        get
        {
            return UnitLayoutData.Current.GetLevelCount(BuildingId);
        }
    }

    /// <summary>
    /// Returns the Technology object for the next level of this
    /// technology. Returns null if there is no next level.
    /// </summary>
    [Singleton]
    public Technology NextLevelInfo
    {
        get
        {
            Technology info = null;
            
            if (Level < MaxLevel)
            {
                info = UnitLayoutData.Current.GetUnit(BuildingId, Level + 1);
            }
            
            return info;
        }
    }

    /// <summary>
    /// Gets a boolean value indicating whether this technology is being
    /// upgraded to the next level.
    /// </summary>
    [Singleton]
    public bool IsResearching
    {
        // State 1 alone is not enough: once the ready time has passed on the server clock the
        // research stops counting as in progress, even before the state is changed.
        get { return (State == 1) && (UpgradeReady > ServerClock.GetServerNow()); }
    }

    /// <summary>
    /// Gets a value between 0f - 1f indicating the progress of
    /// upgrading to the next level.
    /// </summary>
    [Singleton]
    public float ResearchProgress
    {
        get
        {
            float progress = 1.0f;

            if (IsResearching)
            {
                Technology nextInfo = NextLevelInfo;

                if (nextInfo != null)
                {
                    // Progress is one minus the remaining seconds over the full duration Tokens, so
                    // 30 seconds left of 120 gives 0.75; no clamp is applied here.
                    progress = 1.0f - (float)((UpgradeReady - ServerClock.GetServerNow()).TotalSeconds / nextInfo.category.Tokens);
                }
            }

            return progress;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the next level of the technology
    /// is locked.
    /// </summary>
    [Singleton]
    public bool IsNextLevelLocked
    {
        get
        {
            bool isLocked = false;
            Technology info = NextLevelInfo;

            if (info != null)
            {
                // Any one of these three conditions locks the next level; with no next level
                // (already at max) the result stays false.
                isLocked =
                    (info.IsDisabled) ||
                    (info.IsAvailableFor(Player.Current.Continent))  ||
                    (!AreRequirementsMet(Player.Current.Technologies, info.prerequisites));
            }

            return isLocked;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this technology is upgradable.
    /// </summary>
    [Singleton]
    public bool IsUpgradable
    {
        get
        {
            bool isUpgradable = false;

            if (!IsNextLevelLocked)
            {
                Technology info = NextLevelInfo;

                // Upgradable only when the next level is unlocked and the main city passes its dzo
                // check with the two category values.
                if ((info != null) && (Player.Current.MainCity.CheckSelfCondition(info.category.Bonus, info.category.Reward)))
                    isUpgradable = true;
            }

            return isUpgradable;
        }
    }

    /// <summary>
    /// Gets a boolean value indicating whether this technology is ready
    /// to be upgraded.
    /// </summary>
    [Singleton]
    public bool IsReadyForUpgrade
    {
        get
        {
            bool isReady = false;

            if (IsUpgradable)
            {
                Technology info = NextLevelInfo;

                if (info != null)
                {
                    // All three resources must cover the next level's cost; it only gets here once
                    // IsUpgradable is true.
                    if ((Player.Current.MainCity.CrystalAvailable >= info.category.Crystal) &&
                        (Player.Current.MainCity.MithrilAvailable >= info.category.Mithril) &&
                        (Player.Current.MainCity.GoldAvailable >= info.category.Gold))
                    {
                        isReady = true;
                    }
                }
            }

            return isReady;
        }
    }

    /// <summary>
    /// Returns the cost required to research the next level.
    /// </summary>
    /// <param name="city">The city of the player.</param>
    public long GetUpgradeCost(CityBase city)
    {
        // Reads level + 1 with no max check, so at max level the lookup result may be null and the
        // next line would then throw.
        Technology info = UnitLayoutData.Current.GetUnit(BuildingId, Level + 1);
        // Negative costs are clamped to zero and fractional costs round up, for example 12.1
        // becomes 13.
        return (long)Math.Ceiling(Math.Max(0d, info.category.ComputeTotalValue(city)));
    }

    /// <summary>
    /// Returns the price to complete this task immediately.
    /// </summary>
    /// <param name="completionTime">The time to measure the remaining time from.</param>
    public long GetRemainingSeconds(DateTime completionTime)
    {
        // The span is cast to whole seconds by truncation, so 59.9 seconds is priced as 59; a
        // completion time after the ready time gives a negative count.
        return ItemCatalog.Current.GetPrice((long)(UpgradeReady - completionTime).TotalSeconds);
    }

    /// <summary>
    /// Returns whether all the prerequisites are fulfilled in this
    /// array of technologies.
    /// </summary>
    /// <param name="technologies">The player's technologies.</param>
    /// <param name="prerequisites">The prerequisites of a technology.</param>
    public static bool AreRequirementsMet(BuildingSlot[] technologies, IntPair[] prerequisites)
    {
        bool check = true;

        if (prerequisites != null)
        {
            // Stops at the first unmet prerequisite; a null or empty prerequisite list counts as
            // met.
            for (int i = 0; (i < prerequisites.Length) && check; ++i)
            {
                check = IsRequirementMet(technologies, prerequisites[i]);
            }
        }

        return check;
    }

    /// <summary>
    /// Returns whether the prerequisite is fulfilled in this
    /// array of technologies.
    /// </summary>
    /// <param name="technologies">The player's technologies.</param>
    /// <param name="prerequisite">The prerequisite of a technology.</param>
    public static bool IsRequirementMet(BuildingSlot[] technologies, IntPair prerequisite)
    {
        bool check = false;

        // FirstValue indexes the technology array and SecondValue is the minimum level; an index
        // past the array end or a null array counts as unmet.
        if (technologies != null && prerequisite.FirstValue < technologies.Length)
        {
            check = technologies[prerequisite.FirstValue].Level >= prerequisite.SecondValue;
        }

        return check;
    }

    /// <summary>
    /// Checks if the supplied array of technologies has no more research
    /// going on.
    /// </summary>
    /// <param name="technologies">The technologies.</param>
    public static bool NoneResearching(BuildingSlot[] technologies)
    {
        bool check = true;

        if (technologies != null)
        {
            for (int i = 0; i < technologies.Length; ++i)
            {
                // Null slots are skipped, so a sparse array can still report that nothing is
                // researching.
                if (technologies[i] != null && technologies[i].IsResearching)
                {
                    check = false;
                    break;
                }
            }
        }

        return check;
    }

    /// <summary>
    /// This function expand/create an array to a desired capacity.
    /// </summary>
    /// <param name="technologies">The array of technology entries.</param>
    /// <param name="count">The technology count.</param>
    /// <returns>The expanded array.</returns>
    public static BuildingSlot[] EnsureSlots(BuildingSlot[] technologies, int count)
    {
        BuildingSlot[] newTechnologies = technologies;

        // The array is only reallocated when it is missing or too short; a longer array is kept at
        // its own length.
        if ((technologies == null) || (technologies.Length < count))
        {
            newTechnologies = new BuildingSlot[count];

            if (technologies != null)
            {
                // Copy the array elements over.
                Array.Copy(technologies, newTechnologies, technologies.Length);
            }
        }

        // Fill the array elements.
        for (int i = 0; i < newTechnologies.Length; ++i)
        {
            // Every null slot gets a new entry whose BuildingId equals its index, so the slot
            // position and the id always match afterwards.
            if (newTechnologies[i] == null)
            {
                newTechnologies[i] = new BuildingSlot()
                {
                    BuildingId = i,
                };
            }
        }

        return newTechnologies;
    }
}
