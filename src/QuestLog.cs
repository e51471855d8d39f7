using System;
using Mineria;
using Mineria.Data;
using UnityEngine;

/// <summary>
/// Represents all of a user's current daily quests.
/// </summary>
public sealed class QuestLog : ObservableEntity
{
    #region Private Properties

    /// <summary>
    /// Each property set raises a change notification under its own name through _SetProperty.
    /// </summary>
    [Singleton]
    private QuestProgress[] mDailyQuests;

    [Singleton]
    private DateTime mLastDailyQuestAdded;

    [Singleton]
    private DateTime mLastDailyQuestReplaced;

    #endregion

    #region ILogged Methods

    /// <summary>
    /// Gets array of daily quests for the user.
    /// </summary>
    [StringKey("A")]
    public QuestProgress[] Quests
    {
        get { return mDailyQuests; }
        set { _SetProperty(StringTable.Get(-474671756), ref mDailyQuests, value); }
    }

    /// <summary>
    /// Gets the last daily quest added.
    /// </summary>
    [StringKey("B")]
    public DateTime LastQuestAdded
    {
        get { return mLastDailyQuestAdded; }
        set { _SetProperty(StringTable.Get(-474687537), ref mLastDailyQuestAdded, value); }
    }

    /// <summary>
    /// Gets the time that the daily quest was last replaced.
    /// </summary>
    [StringKey("C")]
    public DateTime LastQuestReplaced
    {
        get { return mLastDailyQuestReplaced; }
        set { _SetProperty(StringTable.Get(-474687536), ref mLastDailyQuestReplaced, value); }
    }

    /// <summary>
    /// Gets whether or not the last quest can be replaced.
    /// </summary>
    [Singleton]
    public bool CanReplaceQuest
    {
        // Allowed again once the server day differs from the last replacement day, not after 24
        // hours.
        get { return !ServerClock.IsSameDay(ServerClock.GetServerNow(), LastQuestReplaced); }
    }

    #endregion
}
