/*
 * Holds an events screen, a referral screen, a manager of animated city units and a profile
 * record. EventsDialog builds one navigation tile per TimedEvent, sorted by schedule order, and
 * shows either a leaderboard or a guild prompt for the selected tile. It refreshes the tile labels
 * from EventStatCache on a decisecond update, while a server request refreshes its event and
 * statistic maps. ReferralDialog shows two tiles whose badge counts follow the player's referral
 * counters, and it swaps one content control into the content panel on selection.
 * CombatEffectsManager listens to a city's troop, upgrade and state events, keeps a list of
 * MapUnit objects and reports additions and removals through one collection-changed event.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using Mineria;
using Mineria.Audio;
using Mineria.Utils;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;

using SH.GUI;
using SH.GUI.Dialog;
using SH.Model;

using Math = System.Math;
using Random = System.Random;

/// <summary>
/// _InitializeDialog must run before OnUpdate, because OnUpdate reads _eventMap and InfoPanel,
/// which are created there. _DestroyDialog undoes the update registration made at the end of
/// initialization.
/// </summary>
public sealed class EventsDialog : UIDialog, IHostedDialog, IHostedDialogBackAction, IUpdatable
{
    /// <summary>
    /// Tile bar holding one tile per event, or a single help tile when there are no events. Its
    /// selection handler decides what the content panel shows.
    /// </summary>
    private NavigationBar InfoPanel;
    /// <summary>
    /// Tiles pushed into InfoPanel, in sorted event order.
    /// </summary>
    private TileInfo[] _segments;

    /// <summary>
    /// Events keyed by Id; a later event with the same Id replaces the earlier one.
    /// </summary>
    private Dictionary<string, TimedEvent> _eventMap;
    /// <summary>
    /// Statistics keyed by RecordEntry.Label, which is matched against event Ids and tile keys.
    /// </summary>
    private Dictionary<string, RecordEntry> _stats;

    /// <summary>
    /// Parent for whichever of _statistics or _guildPanel is showing. The selection handler
    /// destroys both panels before creating either, so at most one of them exists.
    /// </summary>
    private GameObject _contentPanel;
    private LeaderboardPanel _statistics;
    private GuildRequiredPanel _guildPanel;

    public EventsDialog()
        : base()
    {
    }

    /// <summary>
    /// For every known event that has a tile, rewrites the tile's label as a countdown: blue with
    /// the lead time while waiting, orange with the remaining time while active, light gray text
    /// otherwise. Waiting is tested before active, so an event reporting both shows the waiting
    /// text.
    /// </summary>
    public void OnUpdate()
    {
        foreach (TimedEvent a in _eventMap.Values)
        {
            ActionButtonControl info = InfoPanel.FindButton(a.Id);
            if (info != null)
            {
                UILabel label = info.UIObject.GetChild<UILabel>(StringTable.Get(-474622543));
                if (label != null)
                {
                    if (a.IsWaiting)
                    {
                        label.text = Localization.Format(StringTable.Get(-474639383), TextHelper.FormatDurationAs(a.LeadingPeriod, TextHelper.DurationFormat.Short));
                        label.color = GameViewHelper.GetBlueColor();
                    }
                    else if (a.IsActive)
                    {
                        label.text = Localization.Format(StringTable.Get(-474639409), TextHelper.FormatDurationAs(a.RemainingPeriod, TextHelper.DurationFormat.Short));
                        label.color = GameViewHelper.GetOrangeColor();
                    }
                    else
                    {
                        label.text = Localization.Get(StringTable.Get(-474639441));
                        label.color = GameViewHelper.GetLightGrayColor();
                    }
                }
                // The cached value is kept in the tile's Optional2DLimit. The item is re-rendered
                // only when that value changed, so an unchanged value costs no UpdateItem call on
                // each tick.
                int cooldown = EventStatCache.Instance.ComputeEventValue(a.Id);

                if (cooldown != info.GetState().Optional2DLimit)
                {
                    info.GetState().Optional2DLimit = cooldown;
                    InfoPanel.UpdateItem(info.GetState());
                }
            }
        }

        // Update statistics panel.
        if (_statistics != null)
        {
            _statistics.OnUpdate();
        }
    }

    #region IHostedDialog Implementation

    /// <summary>
    /// Returning true lets the host go back from this dialog with no further check here.
    /// </summary>
    public bool OnBack(IHostingDialog host)
    {
        return true;
    }

    public void OnRemoved(IHostingDialog host, IHostedDialog removed)
    {
        // If the removed control is null,
        // the dialog itself was removed
        // from the host.
        if (removed != null)
        {
            DialogObject.SetActive(false);
        }
        else
        {
            this.Dispose();
        }
    }

    /// <summary>
    /// Gets the dialog associated with this control.
    /// </summary>
    public UIDialog Dialog
    {
        get
        {
            return this;
        }
    }

    /// <summary>
    /// Gets the back action associated with this control.
    /// </summary>
    public IHostedDialogBackAction BackAction
    {
        get
        {
            return this;
        }
    }

    /// <summary>
    /// Called when this dialog is shown again: it re-activates the hidden object and restores the
    /// title.
    /// </summary>
    public IHostedDialog GoBack(IHostingDialog host, IHostedDialog displayed)
    {
        DialogObject.SetActive(true);

        // Update the dialog title and navigation.
        _host.Title = Localization.Get(StringTable.Get(-474656885));

        return this;
    }

    #endregion

    #region UIDialog Overrides

    public Type DialogType
    {
        get
        {
            return GetType();
        }
    }

    /// <summary>
    /// Builds the screen from the given events and statistics and focuses the tile named by
    /// identifier. The order of steps matters. The title and content panel come first. The event
    /// array is sorted in place before the maps and tiles are built, so tiles follow
    /// Schedule.Order. Tiles are pushed before any tile is activated. The decisecond update is
    /// registered last, after one direct OnUpdate has filled the labels.
    /// </summary>
    protected void _InitializeDialog(TimedEvent[] events, RecordEntry[] stats, string identifier)
    {
        _host.Title = Localization.Get(StringTable.Get(-474656885));

        // Prepare the content panel.
        _contentPanel = DialogObject.GetChild(StringTable.Get(-474632861));

        // Setup the navigation.
        InfoPanel = new NavigationBar(DialogObject.GetChild(StringTable.Get(-474633031), StringTable.Get(-474647665)));
        InfoPanel.AddSelectionHandler(new NavigationBar.SelectionHandler(_InfoPanel_SegmentAdded));

        // Sorts the caller's array in place, ascending by Schedule.Order. For orders 3 and 1 the
        // comparer returns 2, so the event with order 1 comes first.
        Array.Sort<TimedEvent>(events, _EventSortByIndex);

        _eventMap = new Dictionary<string, TimedEvent>();
        _stats = new Dictionary<string, RecordEntry>();
        _InitializeEvents(events, stats);

        // With no events, one help tile takes their place; its key is the one the selection
        // handler treats as help.
        if (events.Length > 0)
        {
            _segments = new TileInfo[events.Length];
            for (int i = 0; i < events.Length; i++)
            {
                // Optional2DLimit starts at 0 here and is filled by OnUpdate from EventStatCache.
                _segments[i] = new TileInfo {Key = events[i].Id, OptionalString = Localization.Get(events[i].Schedule.TitleKey), IconName = events[i].Schedule.Icon, Optional2DVector = new Vector2((float)events[i].Schedule.IconWidth, (float)events[i].Schedule.IconHeight), Optional2DLimit = 0, Style = StringTable.Get(-474656865)};
            }
        }
        else
        {
            _segments = new TileInfo[1];
            _segments[0] = new TileInfo {Key = StringTable.Get(-474664835), OptionalString = Localization.Get(StringTable.Get(-474664891)), Optional2DLimit = 0, Style = StringTable.Get(-474640608)};
        }

        InfoPanel.Push(null, _segments);
        _DisplaySegmentButtons();

        // The identifier is honored only if it names a known event. Otherwise the first event in
        // sorted order is activated, and with no events no tile is activated here.
        if (!string.IsNullOrEmpty(identifier) && _eventMap.ContainsKey(identifier))
        {
            // Display the selected segment
            InfoPanel.ActivateByKey(identifier);
        }
        else
        {
            if (events.Length > 0)
            {
                // Display the first segment
                InfoPanel.ActivateByKey(events[0].Id);
            }
        }

        // Request the latest event data.
        new FlaggedPanelRequest().WithRequest(new KeyValueRequest()).SetDeferredHandler(new ServerRequest<KeyValueRequest, BatchResponse>.ResponseCallback(_OnEventDataReceived));

        // Update UI.
        OnUpdate();

        // Register for updates.
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Decisecond);
    }

    /// <summary>
    /// Initializes the known events and their statistics.
    /// </summary>
    private void _InitializeEvents(TimedEvent[] events, RecordEntry[] stats)
    {
        // Register the events.
        if (events != null)
        {
            // Entries are merged into the maps rather than replacing them, so events missing from
            // a later server reply stay known. Null entries are skipped.
            foreach (TimedEvent a in events)
            {
                if (a != null)
                {
                    _eventMap[a.Id] = a;
                }
            }
        }

        // Update the statistics.
        if (stats != null)
        {
            foreach (RecordEntry a in stats)
            {
                if (a != null)
                {
                    // When the statistic belongs to the tile currently selected and a leaderboard
                    // is open, its Amount is also pushed into the leaderboard through
                    // SetSelectedId.
                    _stats[a.Label] = a;

                    // Update the statistic if it's being displayed.
                    if (InfoPanel.GetSelectedButton() != null && InfoPanel.GetSelectedButton().GetState().Key == a.Label && _statistics != null)
                    {
                        _statistics.SetSelectedId(a.Amount);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unregisters the decisecond callback before destroying the panels, so OnUpdate is not called
    /// on a torn-down InfoPanel. Each field is passed by reference so the helper can clear it.
    /// </summary>
    protected override void _DestroyDialog()
    {
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Decisecond);

        ResourceHelper.DestroyAndClear<NavigationBar>(ref InfoPanel);
        ResourceHelper.DestroyAndClear<LeaderboardPanel>(ref _statistics);
        ResourceHelper.DestroyAndClear<GuildRequiredPanel>(ref _guildPanel);

        base._DestroyDialog();
    }

    #endregion

    #region Instance Methods

    private void _DisplaySegmentButtons()
    {
        // Places the tile bar near the top of the host view: with a view height of 600, the bar's
        // local y is 600 / 2 - 58 = 242.
        InfoPanel.GetRootObject().transform.localPosition = new Vector3(0, _host.ViewRect.height / 2 - 58, 0);
    }

    /// <summary>
    /// Selection handler for the tile bar. It first destroys any open leaderboard or guild panel.
    /// The help tile then shows a message and clears its own selection, while an event tile shows a
    /// guild prompt or the event's leaderboard.
    /// </summary>
    private void _InfoPanel_SegmentAdded(NavigationBar panel, TileInfo segment, bool added)
    {
        ResourceHelper.DestroyAndClear<LeaderboardPanel>(ref _statistics);
        ResourceHelper.DestroyAndClear<GuildRequiredPanel>(ref _guildPanel);

        if (segment.Key == StringTable.Get(-474664835))
        {
            // Present Help.
            MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474664914)));
            panel.ClearSelection(segment.Key);
        }
        else
        {
            // Find the event for this segment.
            TimedEvent timedEvent = null;
            // A key with no matching event leaves the content panel empty after the destruction
            // above.
            _eventMap.TryGetValue(segment.Key, out timedEvent);

            if (timedEvent != null)
            {
                // Guild events need the player to be in a guild. Without one, a GuildRequiredPanel
                // wired to _GuildInit and _GuildJoin fills the content panel and a message is
                // shown.
                if (timedEvent.TimeOffsets.IsGuild && Player.Current.GuildInfo == null)
                {
                    _guildPanel = new GuildRequiredPanel(_contentPanel, _GuildInit, _GuildJoin);
                    WidgetLayoutHelper.StretchToParentAnchors(_guildPanel.UIObject);
                    // Display the Guild UI.
                    MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474639581)));
                }
                else
                {
                    // Find any previous statistics.
                    long completion = 0;
                    // A stored statistic supplies the leaderboard's starting value and is also
                    // handed to EventStatCache. With no stored statistic, the leaderboard starts
                    // from 0.
                    RecordEntry prevStat = null;
                    if (_stats.TryGetValue(timedEvent.Id, out prevStat))
                    {
                        completion = prevStat.Amount;
                        EventStatCache.Instance.AddStat(prevStat);
                    }

                    // Display the leaderboard for the event.
                    _statistics = new LeaderboardPanel(_contentPanel, timedEvent, completion);
                    // Anchors all four sides to the content panel: relative 0 for bottom and left,
                    // 1 for right and top, with zero offsets, so the leaderboard fills the content
                    // panel exactly.
                    UIWidget widget = _statistics.UIObject.GetComponent<UIWidget>();
                    if (widget != null)
                    {
                        widget.bottomAnchor.target = _contentPanel.transform;
                        widget.leftAnchor.target = _contentPanel.transform;
                        widget.rightAnchor.target = _contentPanel.transform;
                        widget.topAnchor.target = _contentPanel.transform;
                        widget.bottomAnchor.Set(0, 0);
                        widget.leftAnchor.Set(0, 0);
                        widget.rightAnchor.Set(1, 0);
                        widget.topAnchor.Set(1, 0);
                    }
                    // Matches the panel depth to the host dialog, then lets the helper reset the
                    // anchors just set.
                    _host.Dialog.AdjustPanelDepth(_statistics.UIObject);
                    WidgetLayoutHelper.ResetAnchors(_statistics.UIObject);

                }
            }
        }
    }

    /// <summary>
    /// Shows the screen with no host, leaving ShowNamed to find or create one, and with no event
    /// focused.
    /// </summary>
    public static void ShowDefault()
    {
        Show((IHostingDialog)null);
    }

    /// <summary>
    /// Displays the events gui on the specified host.
    /// </summary>
    public static void Show(IHostingDialog host)
    {
        ShowNamed(host, null);
    }

    /// <summary>
    /// Displays the events gui on specified host and
    /// focus the event with the specified name.
    /// </summary>
    public static void ShowNamed(IHostingDialog host, string identifier)
    {
        // Host lookup: an existing FullScreenDialog is reused, and a new red full-screen dialog is
        // opened only if none is found.
        if (host == null)
        {
            // Find the fullscreen dialog.
            host = UIDialog.GetFirstDialogOfType(typeof(FullScreenDialog)) as IHostingDialog;
            if (host == null)
            {
                // No host: display inside a view dialog.
                host = FullScreenDialog.ShowRed();
            }
        }

        // Without cached events, the screen waits for the server behind a blocking dialog, which
        // is closed whatever the reply. The dialog is created only on a successful reply, after
        // the cache is filled; a failed reply shows nothing.
        if (EventStatCache.Instance.Events == null)
        {
            // Align with the server.
            BlockingDialog blocker = BlockingDialog.CreateBlockingDialog();
            new FlaggedPanelRequest().WithRequest(new KeyValueRequest()).SetDeferredHandler(delegate(BatchResponse response, ManagedSocket socket)
            {
                blocker.CloseDialog();

                if (BaseResponse.SUCCESS(response))
                {
                    // Update the events.
                    EventStatCache.Instance.ApplyServerData(response);

                    // Display the gui.
                    if (host != null)
                    {
                        EventsDialog.Create(host, EventStatCache.Instance.Events, EventStatCache.Instance.Stats, identifier);
                    }
                }
            });
        }
        else
        {
            // Display the gui.
            EventsDialog.Create(host, EventStatCache.Instance.Events, EventStatCache.Instance.Stats, identifier);
        }
    }

    /// <summary>
    /// Helper function to setup and display the dialog.
    /// </summary>
    public static EventsDialog Create(IHostingDialog host, TimedEvent[] events, RecordEntry[] stats, string identifier)
    {
        // The dialog name and the events, stats and identifier go to CreateDialog, and the host is
        // then asked to show the result. The returned dialog is the one now hosted.
        EventsDialog dialog = UIDialog.CreateDialog<EventsDialog>(host, StringTable.Get(-474664908), events, stats, identifier);
        host.HostDialog(dialog);
        return dialog;
    }

    /// <summary>
    /// Comparer for Array.Sort: negative when a has the lower Schedule.Order, zero when the orders
    /// are equal, positive otherwise.
    /// </summary>
    private static int _EventSortByIndex(TimedEvent a, TimedEvent b)
    {
        return a.Schedule.Order - b.Schedule.Order;
    }

    /// <summary>
    /// Applies the event data received from the server.
    /// </summary>
    private void _OnEventDataReceived(BatchResponse response, ManagedSocket socket)
    {
        // The cache is updated even if this dialog was disposed while waiting. The local maps and
        // the open leaderboard are touched only while the dialog is still alive. A failed reply
        // shows an error message instead.
        if (BaseResponse.SUCCESS(response))
        {
            EventStatCache.Instance.ApplyServerData(response);

            if (!this.IsDisposed)
            {
                _InitializeEvents(response.Entries, response.Details);
            }
        }
        else
        {
            MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474656849)));
        }
    }


    /// <summary>
    /// Opens GuildDialog on the same host with no guild and one string-table key; _GuildJoin
    /// differs only in the key it passes.
    /// </summary>
    private void _GuildInit()
    {
        GuildDialog.Show(this._host, (Guild)null, StringTable.Get(-474658294));
    }

    private void _GuildJoin()
    {
        GuildDialog.Show(this._host, (Guild)null, StringTable.Get(-474658285));
    }

    #endregion

}

/// <summary>
/// Dialog that shows the user's referral code
/// and the friends they have referred.
/// </summary>
public sealed class ReferralDialog : UIDialog, IHostedDialog, IHostedDialogBackAction
{
    /// <summary>
    /// Parent for the single content control shown below the tile bar.
    /// </summary>
    private GameObject _contentPanel;
    /// <summary>
    /// Control currently shown in the content panel; _DisplayControl destroys the old one before
    /// storing a new one.
    /// </summary>
    private UIControl _control;

    private NavigationBar InfoPanel;

    public ReferralDialog()
        : base()
    {
    }

    #region IHostedDialog Implementation

    public bool OnBack(IHostingDialog host)
    {
        return true;
    }

    public void OnRemoved(IHostingDialog host, IHostedDialog removed)
    {
        // If the removed control is null,
        // the dialog itself was removed
        // from the host.
        if (removed != null)
        {
            DialogObject.SetActive(false);
        }
        else
        {
            this.Dispose();
        }
    }

    /// <summary>
    /// Gets the dialog associated with this control.
    /// </summary>
    public UIDialog Dialog
    {
        get
        {
            return this;
        }
    }

    /// <summary>
    /// Gets the back action associated with this control.
    /// </summary>
    public IHostedDialogBackAction BackAction
    {
        get
        {
            return this;
        }
    }

    public IHostedDialog GoBack(IHostingDialog host, IHostedDialog displayed)
    {
        DialogObject.SetActive(true);

        // Update the dialog title and navigation.
        _host.Title = Localization.Get(StringTable.Get(-474670508));

        return this;
    }

    #endregion

    #region UIDialog Overrides

    public Type DialogType
    {
        get
        {
            return GetType();
        }
    }

    /// <summary>
    /// Sets the title and builds two ReferralListItem tiles whose Optional2DLimit badges come from
    /// the player's counters. It then selects the referral-code tile, positions the bar and
    /// subscribes to counter changes last; _DestroyDialog removes that subscription.
    /// </summary>
    protected void _InitializeDialog()
    {
        _host.Title = Localization.Get(StringTable.Get(-474670508));

        _control = null;

        // Prepare the content panel.
        _contentPanel = DialogObject.GetChild(StringTable.Get(-474632861));

        // Setup the navigation.
        InfoPanel = new NavigationBar(DialogObject.GetChild(StringTable.Get(-474633031), StringTable.Get(-474647665)));
        InfoPanel.AddSelectionHandler(new NavigationBar.SelectionHandler(_InfoPanel_SegmentAdded));

        List<TileInfo> segments = new List<TileInfo>();

        // Badge values: with ReferralCount 5 and ReferralGiftCount 2, the referral-code tile shows
        // 5 - 2 = 3 and the invite tile shows 2. Each tile carries the method to run when it is
        // selected.
        segments.AddRange(new TileInfo[]{
            new ReferralListItem {Key = StringTable.Get(-474670530), OptionalString = Localization.Get(StringTable.Get(-474662811)), IconName = StringTable.Get(-474668483), Optional2DVector = new Vector2(64f, 64f), Optional2DLimit = Player.Current.Counts.ReferralCount - Player.Current.Counts.ReferralGiftCount, onSelected = _ReferralCodeControl},
            new ReferralListItem {Key = StringTable.Get(-474670590), OptionalString = Localization.Get(StringTable.Get(-474644722)), IconName = StringTable.Get(-474658463), Optional2DVector = new Vector2(64f, 48f), Optional2DLimit = Player.Current.Counts.ReferralGiftCount, onSelected = _InviteControl}
        });

        InfoPanel.Push(null, segments.ToArray());

        // Focus the referral code
        SelectItem(StringTable.Get(-474670530));

        _DisplaySegmentButtons();

        // Register for counter
        // notifications.
        Player.Current.Counts.PropertyChanged += OnPropertyChanged;
    }

    /// <summary>
    /// When the named counter property is among the changed ones, both tile badges are recomputed
    /// with the setup formulas and re-rendered through UpdateItem. Other property changes are
    /// ignored.
    /// </summary>
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        PropertyNameCollection pnc = new PropertyNameCollection(e);

        // Referral Count Update
        if (pnc.Contains(StringTable.Get(-474670356)))
        {
            TileInfo info = InfoPanel.FindItem(StringTable.Get(-474670590));
            info.Optional2DLimit = Player.Current.Counts.ReferralGiftCount;
            InfoPanel.UpdateItem(info);

            info = InfoPanel.FindItem(StringTable.Get(-474670530));
            info.Optional2DLimit = Player.Current.Counts.ReferralCount - Player.Current.Counts.ReferralGiftCount;
            InfoPanel.UpdateItem(info);
        }
    }

    public void SelectItem(string name)
    {
        InfoPanel.ActivateByKey(name);
    }

    private void _DisplaySegmentButtons()
    {
        // Same placement as the events screen: a view height of 600 gives a local y of 242.
        InfoPanel.GetRootObject().transform.localPosition = new Vector3(0, _host.ViewRect.height / 2 - 58, 0);
    }

    /// <summary>
    /// Closes this dialog and opens the
    /// main menu on its host.
    /// </summary>
    public MainMenuDialog OpenMainMenu()
    {
        // The host is kept in a local before CloseDialog so the main menu opens on the host this
        // dialog was shown on.
        IHostingDialog host = _host;
        CloseDialog();
        return MainMenuDialog.Open(host);
    }

    protected override void _DestroyDialog()
    {
        // Unsubscribes from the player's counters first, because the event would otherwise keep
        // calling OnPropertyChanged on this destroyed dialog.
        Player.Current.Counts.PropertyChanged -= OnPropertyChanged;

        ResourceHelper.DestroyAndClear<UIControl>(ref _control);
        ResourceHelper.DestroyAndClear<NavigationBar>(ref InfoPanel);

        base._DestroyDialog();
    }

    /// <summary>
    /// Replaces the content control. The previous control is destroyed first, and a null control
    /// leaves the panel empty. A non-null control is stretched to fill the content panel with the
    /// same anchor settings as the events leaderboard, then given the host's panel depth.
    /// </summary>
    private void _DisplayControl(UIControl control)
    {
        ResourceHelper.DestroyAndClear<UIControl>(ref _control);
        _control = control;

        if (_control != null)
        {
            UIWidget widget = _control.UIObject.GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.bottomAnchor.target = _contentPanel.transform;
                widget.leftAnchor.target = _contentPanel.transform;
                widget.rightAnchor.target = _contentPanel.transform;
                widget.topAnchor.target = _contentPanel.transform;
                widget.bottomAnchor.Set(0, 0);
                widget.leftAnchor.Set(0, 0);
                widget.rightAnchor.Set(1, 0);
                widget.topAnchor.Set(1, 0);
            }
            _host.Dialog.AdjustPanelDepth(_control.UIObject);
            WidgetLayoutHelper.ResetAnchors(_control.UIObject);
        }
    }

    private void _InfoPanel_SegmentAdded(NavigationBar panel, TileInfo segment, bool added)
    {
        // Every tile pushed by _InitializeDialog is a ReferralListItem, so the cast yields the
        // tile's own callback, which decides the content shown.
        ReferralListItem loader = segment as ReferralListItem;
        loader.onSelected();
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// Displays the referral gui on the specified host.
    /// </summary>
    public static ReferralDialog Create(IHostingDialog host)
    {
        // Same host lookup as EventsDialog.ShowNamed: reuse an existing FullScreenDialog or open a
        // new red one.
        if (host == null)
        {
            // Find the fullscreen dialog.
            host = UIDialog.GetFirstDialogOfType(typeof(FullScreenDialog)) as IHostingDialog;
            if (host == null)
            {
                // No host: display inside a view dialog.
                host = FullScreenDialog.ShowRed();
            }
        }

        // Display the gui.
        ReferralDialog dialog = UIDialog.CreateDialog<ReferralDialog>(host, StringTable.Get(-474670352));
        host.HostDialog(dialog);

        return dialog;
    }

    #endregion

    private void _ReferralCodeControl()
    {
        this._DisplayControl(new GiftReferralPanel(_contentPanel));
    }

    private void _InviteControl()
    {
        // The invite panel reports a picked player back to this dialog so an action dialog can be
        // opened over that entry.
        ReferralGiftPanel invite = new ReferralGiftPanel(_contentPanel);

        invite.AddSelectionListener(new ValueCallback<PlayerListItem>(this._SegmentWasSelected));

        this._DisplayControl(invite);
    }

    private void _SegmentWasSelected(PlayerListItem segment)
    {
        // Since the segments of the navigation
        // panel reside within a scroll view,
        // their position can be determine by
        // converting the scroll view's offset
        // to world space and subtracting half
        // the height of the panel in the desired
        // direction.
        Vector3 location = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(segment.UIObject.transform.position) / AppEnvironment.GetManualScale();

        // Builds a rect centred on the entry. At screen point (400, 300) with a 200 x 60 item, it
        // gives x 300, y 270, width 200, height 60. The rect is passed with the entry's Player and
        // this dialog.
        LordActionDialog2.Show(new Rect(
            location.x - segment.Item.width / 2,
            location.y - segment.Item.height / 2,
            segment.Item.width,
            segment.Item.height),
            segment.Data as Player,
            this);
    }

    /// <summary>
    /// Tile that carries the action to run when it is selected.
    /// </summary>
    private sealed class ReferralListItem : TileInfo
    {
        public Action onSelected;
    }

}

/// <summary>
/// Manages the animated units that move around the buildings of a city.
/// </summary>
public sealed class CombatEffectsManager : DisposableObject, IUpdatable
{
    /// <summary>
    /// Units currently shown; OnUpdate moves units that can no longer move out of this list.
    /// </summary>
    private List<MapUnit> _citizen;
    private CityBase _village;
    /// <summary>
    /// One-element list reused for every add notification, so handlers can rely on its contents
    /// only during the event.
    /// </summary>
    private List<MapUnit> _added;
    /// <summary>
    /// Units taken out of _citizen, held until they are disposed and cleared.
    /// </summary>
    private List<MapUnit> _removed;
    /// <summary>
    /// Number of live WanderBehaviour units; OnUpdate adds random ones only while this is below 5.
    /// </summary>
    private int _warriors;
    private bool _enabled;
    /// <summary>
    /// Raised for both Add and Remove changes of the unit list.
    /// </summary>
    private DisposableEvent _citizenWasAdded = new DisposableEvent();

    /// <summary>
    /// Nine offsets on a 3 x 3 grid, with X in 10, 12, 14 and Y in -56, -58, -60. _inside holds a
    /// second grid with X in -8, -6, -4 and Y in 48, 50, 52.
    /// </summary>
    private static Point[] _outside = new Point[]
    {new Point {X = 14, Y = -56}, new Point {X = 10, Y = -56}, new Point {X = 12, Y = -56}, new Point {X = 14, Y = -58}, new Point {X = 10, Y = -58}, new Point {X = 12, Y = -58}, new Point {X = 14, Y = -60}, new Point {X = 10, Y = -60}, new Point {X = 12, Y = -60},};

    private static Point[] _inside = new Point[]
    {new Point {X = -4, Y = 48}, new Point {X = -8, Y = 48}, new Point {X = -6, Y = 48}, new Point {X = -4, Y = 50}, new Point {X = -8, Y = 50}, new Point {X = -6, Y = 50}, new Point {X = -4, Y = 52}, new Point {X = -8, Y = 52}, new Point {X = -6, Y = 52},};

    /// <summary>
    /// Subscribes to the city's troop, upgrade and state events, then fills the view from the
    /// current buildings; _DisposeInternal removes the three subscriptions.
    /// </summary>
    public CombatEffectsManager(CityBase village)
    {
        _citizen = new List<MapUnit>();
        _added = new List<MapUnit>();
        _removed = new List<MapUnit>();
        _village = village;
        _village.RegisterTroopChanged(new CityBase.TroopsAddedHandler(_AddArmyMark));
        _village.RegisterUpgrading(new CityBase.BuildingUpgradedHandler(_OnArmyActionUpdated));
        _village.RegisterStateChanged(new ValueCallback<Building>(_OnBuildingComplete));
        _enabled = true;
        _warriors = 0;
        _OnArmyComplete();
    }

    public List<MapUnit> Citizen
    {
        get
        {
            return _citizen;
        }
    }

    public bool IsEnabled
    {
        get
        {
            return _enabled;
        }
        set
        {
            // Only a real change acts. Disabling raises a Remove event for the current units, then
            // disposes them, empties the list and resets the wander count. Enabling rebuilds
            // helper units from the buildings, while wander units return through OnUpdate.
            if (_enabled != value)
            {
                _enabled = value;
                if (!_enabled)
                {
                    if (_citizen.Count > 0)
                    {
                        _citizenWasAdded.Invoke(this, new CollectionChangedEventArgs {Action = NotifyCollectionChangedAction.Remove, OldItems = _citizen, NewItems = null});
                        _RemoveFromView(_citizen);
                        _warriors = 0;
                    }
                }
                else
                {
                    _OnArmyComplete();
                }
            }
        }
    }

    public void RegisterChangeHandler(EventHandler<CollectionChangedEventArgs> handler)
    {
        _citizenWasAdded.Register(handler);
    }

    public void UnregisterChangeHandler(EventHandler<CollectionChangedEventArgs> handler)
    {
        _citizenWasAdded.Unregister(handler);
    }

    /// <summary>
    /// Spawns a unit of the given type at the location, tied to the first building of type 9, which
    /// is null when the city has none.
    /// </summary>
    public void SpawnEffectAt(int type, Point location, int direction)
    {
        Building building = this._FindBuilding(9);
        this._AddTrainee(type, location, building, direction);
    }

    /// <summary>
    /// A unit of the given type comes home from the map cell: it enters at the first gate point.
    /// </summary>
    public void SpawnReturningUnit(int type, MapCell from)
    {
        // Uses the first outside grid point and direction 8.
        SpawnEffectAt(type, _outside[0], 8);
    }

    /// <summary>
    /// Adds a group of attacking troops marching into the camp.
    /// </summary>
    public void StartArmyAnimation(Army army)
    {
        // The coroutine spreads the spawns over time, so this returns before any troop is shown.
        UpdateManager.BeginCoroutine(this._AddAttackingCoroutine(army));
    }

    public void OnUpdate()
    {
        if (IsEnabled)
        {
            _RemoveFromView(_removed);
            // Units that can no longer move are collected into _removed, announced in one Remove
            // event and then disposed. The index advances only for kept units, because RemoveAt
            // shifts the next unit into the current slot.
            for (int i = 0; i < _citizen.Count; )
            {
                if (_citizen[i].CanMove())
                {
                    ++i;
                }
                else
                {
                    if (_citizen[i] is WanderBehaviour)
                    {
                        --_warriors;
                    }
                    _removed.Add(_citizen[i]);
                    _citizen.RemoveAt(i);
                }
            }
            if (_removed.Count > 0)
            {
                _citizenWasAdded.Invoke(this, new CollectionChangedEventArgs {Action = NotifyCollectionChangedAction.Remove, OldItems = _removed, NewItems = null});
                _RemoveFromView(_removed);
            }
            // With a 1 in 10 chance per call, a wander unit is added while fewer than 5 exist.
            if (UnityEngine.Random.Range(0, 10) == 0 && _warriors < 5)
            {
                _AddRandomImmortal();
            }
        }
    }

    /// <summary>
    /// Spawns the army's troops one after another.
    /// </summary>
    private IEnumerator _AddAttackingCoroutine(Army army)
    {
        // Picks the inside or outside grid with even odds, then spawns troop i at grid point i %
        // 9, so the 11th troop (i = 10) reuses point 1. A 0.2 second pause follows each spawn, and
        // the loop stops early once disabled or disposed.
        if (army.Troops != null && army.Troops.Length > 0)
        {
            Point[] locations = _inside;
            if (UnityEngine.Random.Range(0, 2) == 1)
            {
                locations = _outside;
            }
            for (int i = 0; i < army.Troops.Length && IsEnabled && !IsDisposed; i++)
            {
                SpawnEffectAt(army.Troops[i].Type, locations[i % locations.Length], 8);
                yield return new WaitForSeconds(0.2f);
            }
        }
    }

    /// <summary>
    /// Rebuilds helper units from the city's buildings, with no sound. It first marks every
    /// building of type 56 or 57 as not working so the helper searches can use them as sources.
    /// Then a building in state 0 or 2 gets a training helper, a working building of type 17 or 7
    /// gets a boost helper, and a working one of type 10 gets a training helper.
    /// </summary>
    private void _OnArmyComplete()
    {
        if (_village.buildings != null)
        {
            int i, j;
            long t;
            for (j = 0; j < _village.buildings.Count; j++)
            {
                long n = _village.buildings[j].BuildingType;
                if (n != 56 && n != 57)
                {
                    continue;
                }
                _village.buildings[j].IsWorking = false;
            }
            for (i = 0; i < _village.buildings.Count; i++)
            {
                long state = _village.buildings[i].State;
                if (state == 0 || state == 2)
                {
                    _OnTrainingComplete(_village.buildings[i], false);
                    continue;
                }
                if (!_village.buildings[i].IsWorking)
                {
                    continue;
                }
                t = _village.buildings[i].BuildingType;
                if (t == 17 || t == 7)
                {
                    _OnBuildingComplete(_village.buildings[i], false);
                    continue;
                }
                if (t == 10)
                {
                    _OnTrainingComplete(_village.buildings[i], false);
                }
            }
        }
    }

    private void _AddTrainee(int type, Point location, Building building, int direction)
    {
        _AddTrainee(type, location, building, direction, true);
    }

    /// <summary>
    /// A sound plays only when playsound is true and the unit's view info names one.
    /// </summary>
    private void _AddTrainee(int type, Point location, Building building, int direction, bool playsound)
    {
        RoamingMovement behavior = new RoamingMovement(_village, type, location, building, direction);
        if (!string.IsNullOrEmpty(behavior.ArmyViewInfo.SoundName) && playsound)
        {
            AudioManager.PlaySound(behavior.ArmyViewInfo.SoundName);
        }
        _AddToView(behavior);
    }

    /// <summary>
    /// Reuses an available BoostActiveCheck by retargeting it. Otherwise it creates one whose
    /// source is the last non-working type 57 building, then the first type 57 building, then the
    /// first type 0 building; the source can still be null.
    /// </summary>
    private void _OnBuildingComplete(Building building, bool playsound)
    {
        BoostActiveCheck existing = _FindAvailableBoostCheck();
        if (existing != null)
        {
            existing.SetTarget(building);
        }
        else
        {
            Building bld = null;
            for (int i = 0; i < _village.buildings.Count; i++)
            {
                if (_village.buildings[i].BuildingType == 57 && !_village.buildings[i].IsWorking)
                {
                    bld = _village.buildings[i];
                }
            }
            if (bld == null)
            {
                bld = this._FindBuilding(57);
                if (bld == null)
                {
                    bld = this._FindBuilding(0);
                }
            }
            _AddToView(new BoostActiveCheck(_village, bld, building, playsound));
        }
    }

    /// <summary>
    /// Returns the first BoostActiveCheck in the list that reports IsAvailable, or null.
    /// </summary>
    private BoostActiveCheck _FindAvailableBoostCheck()
    {
        BoostActiveCheck result = null;
        for (int i = 0; i < _citizen.Count; i++)
        {
            if (_citizen[i] is BoostActiveCheck)
            {
                BoostActiveCheck cb = _citizen[i] as BoostActiveCheck;
                if (cb.IsAvailable)
                {
                    result = cb;
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Same reuse-then-create rule as the boost path, using OccupiedUnitControl and building type
    /// 56.
    /// </summary>
    private void _OnTrainingComplete(Building building, bool playsound)
    {
        OccupiedUnitControl existing = _FindAvailableOccupiedUnit();
        if (existing != null)
        {
            existing.SetTarget(building);
        }
        else
        {
            Building bld = null;
            for (int i = 0; i < _village.buildings.Count; i++)
            {
                if (_village.buildings[i].BuildingType == 56 && !_village.buildings[i].IsWorking)
                {
                    bld = _village.buildings[i];
                }
            }
            if (bld == null)
            {
                bld = this._FindBuilding(56);
                if (bld == null)
                {
                    bld = this._FindBuilding(0);
                }
            }
            _AddToView(new OccupiedUnitControl(_village, bld, building, playsound));
        }
    }

    private OccupiedUnitControl _FindAvailableOccupiedUnit()
    {
        OccupiedUnitControl result = null;
        for (int i = 0; i < _citizen.Count; i++)
        {
            if (_citizen[i] is OccupiedUnitControl)
            {
                OccupiedUnitControl traff = _citizen[i] as OccupiedUnitControl;
                if (traff.IsAvailable)
                {
                    result = traff;
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Does nothing for a city without troops. Otherwise it picks one troop type uniformly, counts
    /// the new wander unit and ties it to the first type 9 building.
    /// </summary>
    private void _AddRandomImmortal()
    {
        if (_village.troops.Count > 0)
        {
            _warriors++;
            int type = _village.troops[UnityEngine.Random.Range(0, _village.troops.Count)].Type;
            _AddToView(new WanderBehaviour(_village, type, this._FindBuilding(9)));
        }
    }

    /// <summary>
    /// The new unit joins _citizen before the event fires, so handlers see it in Citizen as well as
    /// in NewItems.
    /// </summary>
    private void _AddToView(MapUnit citizen)
    {
        _citizen.Add(citizen);
        _added.Clear();
        _added.Add(citizen);
        _citizenWasAdded.Invoke(this, new CollectionChangedEventArgs {Action = NotifyCollectionChangedAction.Add, OldItems = null, NewItems = _added});
    }

    /// <summary>
    /// First building of the given type, or null.
    /// </summary>
    private Building _FindBuilding(int type)
    {
        Building result = null;
        for (int i = 0; i < _village.buildings.Count; i++)
        {
            if (_village.buildings[i].BuildingType == type)
            {
                result = _village.buildings[i];
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Ignored while disabled, so troops added then get no units.
    /// </summary>
    private void _AddArmyMark(SH.Model.Troop[] troops, Building building)
    {
        if (this.IsEnabled)
        {
            UpdateManager.BeginCoroutine(this._AddArmyMarkCoroutine(troops, building));
        }
    }

    /// <summary>
    /// Spawns the added troops at the building one after another.
    /// </summary>
    private IEnumerator _AddArmyMarkCoroutine(SH.Model.Troop[] troops, Building building)
    {
        // Without a type 9 building, no unit is spawned.
        Building bld = this._FindBuilding(9);
        if (bld == null)
        {
            yield break;
        }
        bool playsound = true;
        int total = 0;
        // t walks the troop array, and the shared total caps spawns across all types. With amounts
        // 3 and 2 and a cap of 4, three units of the first type and one of the second appear.
        int t = 0;
        // Spawning stops at MaxMailPerPage units in total across all troop types, or when
        // disabled or disposed.
        while (t < troops.Length && this.IsEnabled == true && total < GameSettings2.Current.MaxMailPerPage)
        {
            if (troops[t].Amount > 0)
            {
                for (int i = 0; i < troops[t].Amount && this.IsEnabled && !IsDisposed && total < GameSettings2.Current.MaxMailPerPage; i++)
                {
                    Point location;
                    // The local flag only places the first unit, at the building's X and its Y
                    // shifted by half of Info.Footprint.Price; later units start at random edge
                    // points. Whether a sound plays follows building.IsWorking instead.
                    if (playsound)
                    {
                        location = new Point {X = building.X, Y = building.Y - building.Info.Footprint.Price / 2};
                    }
                    else
                    {
                        location = building.GetRandomEdgePoint();
                    }
                    _AddTrainee(troops[t].Type, location, bld, 0, building.IsWorking);
                    playsound = false;
                    total++;
                    yield return new WaitForSeconds(0.2f);
                }
            }
            t++;
        }
        yield break;
    }

    /// <summary>
    /// A new value of 0 or 2 spawns a training helper with sound; other values are ignored.
    /// </summary>
    private void _OnArmyActionUpdated(Building building, long old, long value)
    {
        if (this.IsEnabled && (value == 0 || value == 2))
        {
            _OnTrainingComplete(building, true);
        }
    }

    /// <summary>
    /// State-change handler that acts only on working buildings: type 10 gets a training helper,
    /// and types 7 and 17 get a boost helper, both with sound.
    /// </summary>
    private void _OnBuildingComplete(Building building)
    {
        if (this.IsEnabled && building.IsWorking)
        {
            long type = building.BuildingType;
            if (type == 10)
            {
                _OnTrainingComplete(building, true);
            }
            else if (type == 7 || type == 17)
            {
                _OnBuildingComplete(building, true);
            }
        }
    }

    /// <summary>
    /// Disposes every unit in the list and then empties it, so passing _citizen empties the shown
    /// units too.
    /// </summary>
    private void _RemoveFromView(List<MapUnit> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            list[i].Dispose();
        }
        list.Clear();
    }

    /// <summary>
    /// Unregisters with new delegates over the same methods, then disposes every unit list and the
    /// change event. No event is raised for the units disposed here.
    /// </summary>
    protected override void _DisposeInternal()
    {
        _village.UnregisterTroopChanged(new CityBase.TroopsAddedHandler(_AddArmyMark));
        _village.UnregisterUpgrading(new CityBase.BuildingUpgradedHandler(_OnArmyActionUpdated));
        _village.UnregisterStateChanged(new ValueCallback<Building>(_OnBuildingComplete));
        _RemoveFromView(_citizen);
        _RemoveFromView(_added);
        _RemoveFromView(_removed);
        _citizenWasAdded.Dispose();
    }
}

/// <summary>
/// Profile record whose fields map to the string keys A to G.
/// </summary>
public sealed class ProfileInfo
{
    [StringKey("A")]
    public long Id;
    [StringKey("B")]
    public string Title;
    [StringKey("C")]
    public string Code;
    [StringKey("D")]
    public int Flags;
    [StringKey("E")]
    public string Region;
    [StringKey("F")]
    public int Level;
    [StringKey("G")]
    public int Rank;

    [Singleton]
    public static ProfileInfo Current
    {
        get;
        set;
    }

    [Singleton]
    public bool IsRatingEnabled
    {
        get
        {
            // Bit 0x1 of Flags. With Flags 3 both flag properties are true; with Flags 2 only
            // IsFemaleTutorial is.
            return (Flags & 0x1) > 0;
        }
    }

    [Singleton]
    public bool IsFemaleTutorial
    {
        get
        {
            return (Flags & 0x2) > 0;
        }
    }
}
