/*
 * Holds one event's named reward set and sorts it into views by RewardType: 2 is the joining
 * reward, 1 are milestone rewards, and available rewards are every other type plus the milestones
 * whose set still has a future UnlockTime. Each list view builds a new array on every read,
 * ordered by ascending Duration. A single instance is kept in a static field, loaded lazily from
 * persistent storage and saved back whenever it is replaced.
 */
using System;
using System.Collections.Generic;

public sealed class EventRewardSet
{
    [StringKey("A")]
    public string Name;
    [StringKey("B")]
    public int Tier;
    [StringKey("C")]
    public DateTime UnlockTime;
    [StringKey("D")]
    public TextTemplate[] Rewards;

    /// <summary>
    /// Returns the first reward whose RewardType is 2, or null when Rewards has none.
    /// </summary>
    [Singleton]
    public TextTemplate JoiningReward
    {
        get
        {
            TextTemplate result = null;
            for(int i = 0; i < Rewards.Length; ++i)
            {
                if(Rewards[i].RewardType == 2)
                {
                    result = Rewards[i];
                    break;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Collects the RewardType 1 entries and sorts them by Duration, so a 60 comes before a 300.
    /// </summary>
    [Singleton]
    public TextTemplate[] MilestoneRewards
    {
        get
        {
            List<TextTemplate> rewards = new List<TextTemplate>();
            for(int i = 0; i < Rewards.Length; ++i)
            {
                if(Rewards[i].RewardType == 1)
                {
                    rewards.Add(Rewards[i]);
                }
            }
            rewards.Sort(CompareMilestones);
            return rewards.ToArray();
        }
    }

    /// <summary>
    /// The time test is on the set's UnlockTime, not on each reward's, so milestones drop out of
    /// this list all at once when the server clock passes it.
    /// </summary>
    [Singleton]
    public TextTemplate[] AvailableRewards
    {
        get
        {
            List<TextTemplate> rewards = new List<TextTemplate>();
            for(int i = 0; i < Rewards.Length; ++i)
            {
                if(Rewards[i].RewardType != 1 || this.UnlockTime > ServerClock.GetServerNow())
                {
                    rewards.Add(Rewards[i]);
                }
            }
            rewards.Sort(CompareAvailable);
            return rewards.ToArray();
        }
    }

    /// <summary>
    /// Linear scan that returns the first reward whose Key equals the argument, or null when
    /// nothing matches.
    /// </summary>
    public TextTemplate FindReward(string key)
    {
        TextTemplate result = null;
        for(int i = 0; i < Rewards.Length; ++i)
        {
            if(Rewards[i].Key == key)
            {
                result = Rewards[i];
                break;
            }
        }
        return result;
    }

    #region Static property
    /// <summary>
    /// The first read loads the stored copy under a fixed table key; later reads return the cached
    /// instance without touching storage.
    /// </summary>
    [Singleton]
    public static EventRewardSet Current
    {
        get
        {
            if(current == null)
            {
                current = AppEnvironment.LoadPersistent<EventRewardSet>(StringTable.Get(-474681424));
            }
            return current;
        }
        // A null assignment is ignored, so the cached set is never cleared through this setter;
        // any other value replaces the cache and is written out at once.
        set
        {
            if(value != null)
            {
                current = value;
                AppEnvironment.SavePersistent<EventRewardSet>(current, StringTable.Get(-474681424));
            }
        }
    }
    #endregion

    [Singleton]
    private static EventRewardSet current;
    /// <summary>
    /// Subtracting Durations gives a negative, zero or positive result, which List.Sort reads as an
    /// ascending order.
    /// </summary>
    private static int CompareMilestones(TextTemplate a, TextTemplate b)
    {
        return a.Duration - b.Duration;
    }
    private static int CompareAvailable(TextTemplate a, TextTemplate b)
    {
        return a.Duration - b.Duration;
    }
}
