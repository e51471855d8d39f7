/*
 * Observable per-player record of gift, referral, starred-count and log data, with lookups over
 * its arrays. Every setter passes a name key and the backing field to _SetProperty rather than
 * assigning directly. The helpers scan the map-cell gift log, the claimed one-time gift ids and
 * the referral rewards, treating a null array as empty. Referral lookups also consult
 * EventRewardSet.Current and Player.Current.
 */
using Mineria.Data;
using System;
using System.Collections.Generic;

public sealed class PlayerGiftData : ObservableEntity
{
    [StringKey("A")] public IdentifiedValue[] GuildGiftState { get { return this._guildGiftState; } set { this._SetProperty(StringTable.Get(-474687642), ref this._guildGiftState, value); } } [Singleton] private IdentifiedValue[] _guildGiftState;
    [StringKey("B")] public GiftOffer[] FriendGift { get { return this._friendGift; } set { this._SetProperty(StringTable.Get(-474638496), ref this._friendGift, value); } } [Singleton] private GiftOffer[] _friendGift;
    [StringKey("D")] public int ExtraMarks { get { return this._extraMarks; } set { this._SetProperty(StringTable.Get(-474687669), ref this._extraMarks, value); } } [Singleton] private int _extraMarks;
    [StringKey("E")] public int ExtraStarredMails { get { return this._extraStarredMails; } set { this._SetProperty(StringTable.Get(-474687656), ref this._extraStarredMails, value); } } [Singleton] private int _extraStarredMails;
    [StringKey("F")] public int ExtraStarredReports { get { return this._extraStarredReports; } set { this._SetProperty(StringTable.Get(-474687712), ref this._extraStarredReports, value); } } [Singleton] private int _extraStarredReports;
    [StringKey("G")] public DateTime LastBlogRead { get { return this._lastBlogRead; } set { this._SetProperty(StringTable.Get(-474687730), ref this._lastBlogRead, value); } } [Singleton] private DateTime _lastBlogRead;
    [StringKey("H")] public GiftOffer[] ReferralRewards { get { return this._referralRewards; } set { this._SetProperty(StringTable.Get(-474645201), ref this._referralRewards, value); } } [Singleton] private GiftOffer[] _referralRewards;
    [StringKey("I")] public long ReferralPoints { get { return this._referralPoints; } set { this._SetProperty(StringTable.Get(-474642840), ref this._referralPoints, value); } } [Singleton] private long _referralPoints;
    [StringKey("J")] public string[] ClaimedOneTimeGift { get { return this._claimedOneTimeGift; } set { this._SetProperty(StringTable.Get(-474687715), ref this._claimedOneTimeGift, value); } } [Singleton] private string[] _claimedOneTimeGift;
    [StringKey("M")] public TimedMessage[] MapCellGiftLog { get { return this._mapCellGiftLog; } set { this._SetProperty(StringTable.Get(-474687494), ref this._mapCellGiftLog, value); } } [Singleton] private TimedMessage[] _mapCellGiftLog;

    public DateTime GetMapCellGiftTime(string mapcellId)
    {
        // Returns the timestamp of the first log entry whose message equals the id. The result is
        // DateTime.MinValue when nothing matches or the log is null.
        var coolDown = DateTime.MinValue;

        if (MapCellGiftLog != null)
        {
            for (var i = 0; i < MapCellGiftLog.Length; i++)
            {
                if (MapCellGiftLog[i].Message == mapcellId)
                {
                    coolDown = MapCellGiftLog[i].Timestamp;
                    break;
                }
            }
        }

        return coolDown;
    }

    public bool HasClaimedOneTimeGift(string gifturi)
    {
        bool isClaimed = false;

        if (ClaimedOneTimeGift != null)
        {
            for (int i = 0; i < ClaimedOneTimeGift.Length; i++)
            {
                // Plain string equality, so matching is case-sensitive.
                if (gifturi == ClaimedOneTimeGift[i])
                {
                    isClaimed = true;
                    break;
                }
            }
        }

        return isClaimed;
    }

    public void AddClaimedOneTimeGift(string gifturi)
    {
        // Builds a new array with the new id first and the old ids after, so [a] plus b gives [b,
        // a]; duplicates are not checked. Assigning a whole new array, rather than editing in
        // place, routes the change through the setter.
        var coll = new System.Collections.Generic.List<string>();
        coll.Add(gifturi);

        if (this.ClaimedOneTimeGift != null)
        {
            coll.AddRange(ClaimedOneTimeGift);
        }

        this.ClaimedOneTimeGift = coll.ToArray();
    }

    [Singleton]
    public GiftOffer JoiningReward
    {
        get
        {
            GiftOffer reward = null;
            // Finds the referral reward for the joining achievement sent by the current player.
            // The result is null when no joining achievement is set or no reward matches.
            TextTemplate joinGameAchieve = EventRewardSet.Current.JoiningReward;

            if (joinGameAchieve != null)
            {
                reward = FindReferralReward(joinGameAchieve.Key, Player.Current.Id);
            }

            return reward;
        }
    }

    public GiftOffer[] GetReferralRewardsByType(int rewardType)
    {
        var rewards = new List<GiftOffer>();
        if (ReferralRewards != null)
        {
            for (int i = 0; i < ReferralRewards.Length; ++i)
            {
                // Rewards whose message resolves to no achievement are skipped, and the original
                // order is kept.
                var achi = EventRewardSet.Current.FindReward(ReferralRewards[i].Message);

                if (achi != null && achi.RewardType == rewardType)
                {
                    rewards.Add(ReferralRewards[i]);
                }
            }
        }

        return rewards.ToArray();
    }

    public GiftOffer[] GetReferralRewardsByUser(string userid)
    {
        var rewards = new List<GiftOffer>();

        if (ReferralRewards != null)
        {
            for (int i = 0; i < ReferralRewards.Length; ++i)
            {
                // Entries without a sender are skipped, and the matches are sorted newest first.
                if (ReferralRewards[i].Sender != null && ReferralRewards[i].Sender.UserID == userid)
                {
                    rewards.Add(ReferralRewards[i]);
                }
            }

            rewards.Sort(CompareReward);
        }

        return rewards.ToArray();
    }

    public GiftOffer FindReferralReward(string achievementId, string userid)
    {
        GiftOffer reward = null;

        if (ReferralRewards != null)
        {
            for (int i = 0; i < ReferralRewards.Length; ++i)
            {
                // The first entry matching both the sender id and the achievement id wins.
                if (ReferralRewards[i].Sender != null && ReferralRewards[i].Sender.UserID == userid && ReferralRewards[i].Message == achievementId)
                {
                    reward = ReferralRewards[i];
                    break;
                }
            }
        }

        return reward;
    }

    private static int CompareReward(GiftOffer r, GiftOffer l)
    {
        // The arguments are compared in reverse, giving descending CreatedAt, so a later reward
        // sorts ahead of an earlier one.
        return l.CreatedAt.CompareTo(r.CreatedAt);
    }
}
