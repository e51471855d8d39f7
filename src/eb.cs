/*
 * Collects badge counts for the UI from the player, its mail and reports, the inventory, event
 * stats, guild help chat and the help service, and re-raises their changes as property changes
 * under its own names. The constructor subscribes to each source and _DisposeInternal removes the
 * same subscriptions, so the counter has to be disposed to detach from them. Three request classes
 * then bind request and response types to codes and call names.
 */
using System;
using System.ComponentModel;

using Mineria.Data;

////////////////////////////////////////////////////////////////////////////////
// New Notifier

public sealed class NotificationCounter : ObservableEntity
{
    /// <summary>
    /// Player used to get player data
    /// </summary>
    private Player player;

    /// <summary>
    /// Guild observable attached to the notifier
    /// </summary>
    private Guild _CurrentGuild
    {
        get { return currentGuild; }
        // Moves the PropertyChanged subscription from the old guild to the new one; setting null,
        // as dispose does, only detaches.
        set
        {
            if (currentGuild != null)
            {
                currentGuild.PropertyChanged -= OnGuildChanged;
            }
            currentGuild = value;
            if (currentGuild != null)
            {
                currentGuild.PropertyChanged += OnGuildChanged;
            }
        }
    }
    private Guild currentGuild;

    /// <summary>
    /// Total count of all notifications
    /// </summary>
    public int TotalCount { get { return MailCount + ReportCount + GuildCount + NewsCount + HelpCount + BagCount + ReferralCount + EventCount; } }

    #region Tips

    /// <summary>
    /// Count of unread news
    /// </summary>
    public int NewsCount { get { return player.UnreadBlogs; } }

    /// <summary>
    /// Count of unread mails
    /// </summary>
    public int MailCount { get { return player.Mail.InboxUnreadCount; } }

    /// <summary>
    /// Count of unread reports
    /// </summary>
    public int ReportCount { get { return player.Report.ReportUnreadCount; } }

    /// <summary>
    /// Count of guild gifts / invitations
    /// </summary>
    public int GuildCount { get { return currentGuild != null ? player.GiftCount : player.InviteCount; } }

    /// <summary>
    /// Count of items in intercity bag
    /// </summary>
    public int BagCount { get { return ResourceStock.Current.CountInventoryItems(player); } }

    /// <summary>
    /// Referral List Referral Count
    /// </summary>
    public int ReferralCount { get { return player.ReferralGiftCount; } }

    /// <summary>
    /// QuestCount is not part of TotalCount; it is raised when the player reports a
    /// QuestNotifyCount change.
    /// </summary>
    public int QuestCount { get { return player.QuestNotifyCount; } }

    /// <summary>
    /// Tabs notify Num
    /// </summary>
    public int ReferralGiftCount
    {
        get
        {
            // Subtracts one for a pending joining reward and one per type-1 referral reward, e.g.
            // 5 with a joining reward and two type-1 rewards gives 2.
            int num = player.ReferralGiftCount;
            if (player.Gifts.JoiningReward != null)
                num--;
            var lInt1 = player.Gifts.GetReferralRewardsByType(1);
            if (lInt1 != null)
                num -= lInt1.Length;
            return num;
        }
    }
    public int EventCount { get { return EventStatCache.Instance.TotalEventValue(); } }
    #endregion Tips

    #region Help Tips

    /// <summary>
    /// Count of needs helping
    /// </summary>
    public int HelpCount
    {
        get { return _heartCount; }
        // Setting raises a HelpCount change; the start value comes from the help service's unread
        // count.
        set { _SetProperty("HelpCount", ref _heartCount, value); }
    }
    private int _heartCount;

    public int GuildHelpCount
    {
        // Read-only here; OnGuildHelpChanged refreshes it from ChatMessage.GuildHelpCount.
        get { return _guildHelpCount; }
    }
    private int _guildHelpCount;
    #endregion Help Tips

    public NotificationCounter(Player player)
    {
        this.player = player;
        this.player.PropertyChanged += OnPlayerPropertyChange;
        this.player.Mail.PropertyChanged += OnMailPropertyChange;
        this.player.Report.PropertyChanged += OnReportPropertyChange;
        // Goes through the setter so the current guild's change events are wired as well.
        _CurrentGuild = this.player.CurrentGuild;
        _heartCount = HelpshiftService.GetUnreadCount();
        _guildHelpCount = ChatMessage.GuildHelpCount;
        ResourceStock.Current.AddListener(OnBuildingUpgradeComplete);
        ChatMessage.GuildHelp.PropertyChanged += OnGuildHelpChanged;
        EventStatCache.Instance.RegisterChanged(OnPlayerEventChanged);
    }

    #region private event functions

    #region Property Change Events

    private void OnPlayerPropertyChange(object sender, PropertyChangedEventArgs evt)
    {
        var names = new PropertyNameCollection(evt);
        // A Gifts change also refreshes the guild reference, which GuildCount uses to choose
        // between gifts and invites. Invites matter only without a guild and Members only with
        // one.
        if (names.Contains("Gifts"))
        {
            _CurrentGuild = player.CurrentGuild;
            _NotifyPropertyChanged("NotifyCount");
        }
        if (names.Contains("Blogs"))
        {
            _NotifyPropertyChanged("NotifyCount");
        }
        if (currentGuild == null)
        {
            if (names.Contains("Invites"))
            {
                _NotifyPropertyChanged("NotifyCount");
            }
        }
        else
        {
            if (names.Contains("Members"))
            {
                _NotifyPropertyChanged("NotifyCount");
            }
        }
        if (names.Contains("ResourceContainer"))
        {
            _NotifyPropertyChanged("BagCount");
        }
        if (names.Contains("ClearReferalGift"))
        {
            _NotifyPropertyChanged("ReferralCount");
        }
        if (names.Contains("QuestNotifyCount"))
        {
            _NotifyPropertyChanged("QuestCount");
        }
    }

    private void OnMailPropertyChange(object sender, PropertyChangedEventArgs evt)
    {
        var names = new PropertyNameCollection(evt);
        if (names.Contains("InboxUnreadCount"))
        {
            _NotifyPropertyChanged("MailCount");
        }
    }

    private void OnReportPropertyChange(object sender, PropertyChangedEventArgs evt)
    {
        var names = new PropertyNameCollection(evt);
        // Any of the three report names triggers a ReportCount change.
        if (names.Contains("ReportUnreadCount", "RecentScoutCount", "TroopRetreatedCount"))
        {
            _NotifyPropertyChanged("ReportCount");
        }
    }

    #endregion Property Change Events

    #region Events

    private void OnBuildingUpgradeComplete(object sender, EventArgs evt)
    {
        // Any call from the inventory listener is raised as a BuildCount change.
        _NotifyPropertyChanged("BuildCount");
    }

    private void OnGuildChanged(object sender, PropertyChangedEventArgs evt)
    {
    }

    private void OnGuildHelpChanged(object sender, PropertyChangedEventArgs evt)
    {
        playerProperty();
    }

    private void playerProperty()
    {
        _SetProperty("GuildHelpCount", ref _guildHelpCount, ChatMessage.GuildHelpCount);
    }
    #endregion Events

    #endregion private event functions

    protected override void _DisposeInternal()
    {
        // Detaches from the same sources the constructor attached to, the guild first through the
        // setter.
        _CurrentGuild = null;
        player.PropertyChanged -= OnPlayerPropertyChange;
        player.Mail.PropertyChanged -= OnMailPropertyChange;
        player.Report.PropertyChanged -= OnReportPropertyChange;
        ResourceStock.Current.RemoveListener(OnBuildingUpgradeComplete);
        ChatMessage.GuildHelp.PropertyChanged -= OnGuildHelpChanged;
        EventStatCache.Instance.UnregisterChanged(OnPlayerEventChanged);
        base._DisposeInternal();
    }
    private void OnPlayerEventChanged()
    {
        // Event stat changes are raised as EventCount.
        _NotifyPropertyChanged("EventCount");
    }
}

public sealed class GuildPromoteReuest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    /// <summary>
    /// Binds code 931 to the Guild.Rank call.
    /// </summary>
    public GuildPromoteReuest() : base(931, @"Guild.Rank") { }
}

public sealed class ResearchStartRequest : ServerRequest<LordInfoRequest, MapCellResponse2>
{
    /// <summary>
    /// Binds code 405 to the Missions.GetMissions call.
    /// </summary>
    public ResearchStartRequest() : base(405, @"Missions.GetMissions") { }
}

public sealed class TroopMoveRequest : ServerRequest<CodeRedeemRequest, LoginResponse>
{
    public TroopMoveRequest() : base(300, @"Player.GetPlayerInfo") { }
}
