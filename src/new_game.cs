public partial class TimedEventPanel : Mineria.GUI.UIControl, IUpdatable {
    /// <summary>
    /// The event whose state, names, rules and thresholds drive every part of the panel. OnUpdate
    /// does nothing while it is null, but the constructor's layout steps read it directly, so the
    /// constructor needs a non-null schedule.
    /// </summary>
    protected TimedEvent Schedule;
    /// <summary>
    /// The count shown in the header and on the progress slider. It is set in the constructor and
    /// replaced by each SetAmount call.
    /// </summary>
    protected long Amount;
    /// <summary>
    /// Stays 0 when thresholds exist. Set to 120 only when the slider is hidden, matching the 120
    /// added to the content's bottom anchor in BuildProgressMarkers.
    /// </summary>
    protected int BottomOffset;
    private UILabel timeLabel;
    private UILabel statusLabel;
    private Mineria.GUI.VirtualizedListView2 listView;
    /// <summary>
    /// The order of steps matters. ViewSize is set before UpdateDescription reads it for widths.
    /// Both labels are looked up before UpdateHeader, which calls SetAmount and OnUpdate and writes
    /// to them.
    /// </summary>
    public TimedEventPanel(string name, UnityEngine.GameObject parent, TabBar tabBar, UIScrollView scrollView, TimedEvent schedule, long amount) : base(name, parent) {
        // The context holds the tab bar and this panel, so the two button handlers below can
        // switch tabs using the schedule's leaderboard flag.
        TimedEventPanel.ClickContext context = new TimedEventPanel.ClickContext();
        context.Source = tabBar;
        context.Owner = this;
        Schedule = schedule;
        Amount = amount;
        listView = MineriaExtensions.GetChild<Mineria.GUI.VirtualizedListView2>(UIObject, new object[]{StringTable.Get(-474639513), StringTable.Get(-474639868)});
        listView.ScrollView = scrollView;
        listView.Panel = scrollView.GetComponent<UIPanel>();
        // The view is the screen size less 580 across and 128 down. For example, a 1920 by 1080
        // screen gives 1340 by 952. UpdateDescription later derives the label width (1340 - 150 =
        // 1190) and background width (1340 - 70 = 1270) from the x value.
        listView.ViewSize = AppEnvironment.GetManualScreenSize() - new UnityEngine.Vector2(580f, 128f);
        listView.Factory = new ListItemFactory();
        // Each bonus in the schedule's rules becomes one row, built by ListItemFactory.
        listView.Data = Schedule.TimeOffsets.Rules.Bonuses;
        // The status and time labels share the same three parent segments and differ only in the
        // last path segment.
        statusLabel = MineriaExtensions.GetChild<UILabel>(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474622543), StringTable.Get(-474624785)});
        timeLabel = MineriaExtensions.GetChild<UILabel>(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474622543), StringTable.Get(-474639961)});
        MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474633488), StringTable.Get(-474639601)})).onClick = new UIEventListener.VoidDelegate(context.OnDetailsClicked);
        MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474640052), StringTable.Get(-474639587)})).onClick = new UIEventListener.VoidDelegate(context.OnGuildButtonClicked);
        // UpdateHeader also fills the amount and the timer, so the panel shows values before the
        // first OnUpdate tick.
        UpdateHeader();
        UpdateDescription();
        BuildProgressMarkers();
    }
    /// <summary>
    /// Picks one of three display states per update. Waiting shows the LeadingPeriod countdown in
    /// blue, active shows RemainingPeriod in orange, and anything else shows a fixed localized text
    /// in light gray. IsWaiting is tested first, so it wins if both flags are set.
    /// </summary>
    public void OnUpdate() {
        if (Schedule != null) {
            if (Schedule.IsWaiting) {
                // The format gets an empty argument, and Trim removes any leading or trailing
                // whitespace the empty placeholder leaves behind.
                statusLabel.text = Localization.Format(StringTable.Get(-474639383), new object[]{string.Empty}).Trim();
                timeLabel.text = TextHelper.FormatDurationAs(Schedule.LeadingPeriod, TextHelper.DurationFormat.Default);
                ((UIWidget)timeLabel).color = GameViewHelper.GetBlueColor();
            } else if (Schedule.IsActive) {
                statusLabel.text = Localization.Format(StringTable.Get(-474639409), new object[]{string.Empty}).Trim();
                timeLabel.text = TextHelper.FormatDurationAs(Schedule.RemainingPeriod, TextHelper.DurationFormat.Default);
                ((UIWidget)timeLabel).color = GameViewHelper.GetOrangeColor();
            } else {
                // Uses the same status key as the active branch; only the time text and its colour
                // differ.
                statusLabel.text = Localization.Format(StringTable.Get(-474639409), new object[]{string.Empty}).Trim();
                timeLabel.text = Localization.Get(StringTable.Get(-474639441));
                ((UIWidget)timeLabel).color = GameViewHelper.GetLightGrayColor();
            }
        }
    }
    /// <summary>
    /// Stores the new amount and writes it with the shared number format to the header label. When
    /// Thresholds is not null, it also drives the slider and its label. Only a null Thresholds
    /// skips the slider part; an empty array still reaches it.
    /// </summary>
    public void SetAmount(long amount) {
        Amount = amount;
        MineriaExtensions.GetChild<UILabel>(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474640052), StringTable.Get(-474639961)}).text = Amount.ToString(StringTable.Get(-474631807));
        if (Schedule.TimeOffsets.Rules.Thresholds != null) {
            Mineria.GUI.UISmoothSlider slider = MineriaExtensions.GetChild<Mineria.GUI.UISmoothSlider>(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474639433)});
            // GetProgressRatio turns the raw amount into the slider's target position.
            slider.Target = Schedule.TimeOffsets.Rules.GetProgressRatio(Amount);
            // The target time is half a second ahead of now, giving the slider that long to move
            // from its current value to the new ratio.
            slider.TargetTime = System.DateTime.UtcNow.AddSeconds(0.5);
            MineriaExtensions.GetChild<UILabel>(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474639433), StringTable.Get(-474635790), StringTable.Get(-474631756)}).text = Amount.ToString(StringTable.Get(-474631807));
        }
    }
    /// <summary>
    /// For N thresholds, places N - 1 markers at fractions i/N of the slider, each labelled with
    /// threshold i - 1, then one end marker from a separate resource at the right edge labelled
    /// with the last threshold. With N = 4, thresholds 0, 1 and 2 sit at 0.25, 0.5 and 0.75, and
    /// threshold 3 at 1.0. With no thresholds, the slider is hidden and the content shrinks
    /// instead.
    /// </summary>
    private void BuildProgressMarkers() {
        if (Schedule.TimeOffsets.Rules.Thresholds != null && Schedule.TimeOffsets.Rules.Thresholds.Length > 0) {
            UnityEngine.GameObject sliderObject = MineriaExtensions.GetChild(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474639433)});
            UIWidget marker;
            // The loop starts at 1 and stops before Length. With a single threshold, no loop
            // marker is made and only the end marker appears.
            for (int i = 1; i < Schedule.TimeOffsets.Rules.Thresholds.Length; i++) {
                // Each marker is a new child of the slider object, anchored at 36 units wide (-18
                // to +18) and 80 tall (-40 to +40) around its fraction of the width.
                marker = ResourceHelper.AddResourceChild(StringTable.Get(-474639462), sliderObject).GetComponent<UIWidget>();
                MineriaExtensions.GetChild<UILabel>((UnityEngine.MonoBehaviour)marker, new object[]{StringTable.Get(-474636078)}).text = Schedule.TimeOffsets.Rules.Thresholds[i - 1].Threshold.ToString(StringTable.Get(-474631807));
                ((UIRect)marker).SetAnchor(sliderObject, 1f / Schedule.TimeOffsets.Rules.Thresholds.Length * i, -18, 0.5f, -40, 1f / Schedule.TimeOffsets.Rules.Thresholds.Length * i, 18, 0.5f, 40);
            }
            // The end marker is anchored from -36 to 0 against the right edge, so it stays inside
            // the slider instead of being centred on it.
            marker = ResourceHelper.AddResourceChild(StringTable.Get(-474639257), sliderObject).GetComponent<UIWidget>();
            MineriaExtensions.GetChild<UILabel>((UnityEngine.MonoBehaviour)marker, new object[]{StringTable.Get(-474636078)}).text = Schedule.TimeOffsets.Rules.Thresholds[Schedule.TimeOffsets.Rules.Thresholds.Length - 1].Threshold.ToString(StringTable.Get(-474631807));
            ((UIRect)marker).SetAnchor(sliderObject, 1f, -36, 0.5f, -40, 1f, 0, 0.5f, 40);
        } else {
            // Without thresholds, the content's bottom anchor moves up by 120 and
            // ResetAndUpdateAnchors reapplies it at once. Then the slider is deactivated and
            // BottomOffset records the same 120.
            UIWidget content = MineriaExtensions.GetChild<UIWidget>(UIObject, StringTable.Get(-474636089));
            ((UIRect)content).bottomAnchor.absolute += 120;
            ((UIRect)content).ResetAndUpdateAnchors();
            MineriaExtensions.GetChild(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474639433)}).SetActive(false);
            BottomOffset = 120;
        }
    }
    /// <summary>
    /// Shows the description block only when the event has a description key, and hides it
    /// otherwise. The label and background are sized from the list view's width. The list object is
    /// then pushed down by the background's height plus 128. For example, a printed height of 60
    /// gives a 160-high background and moves the list down 288.
    /// </summary>
    protected void UpdateDescription() {
        if (!string.IsNullOrEmpty(Schedule.TimeOffsets.DescriptionKey)) {
            UILabel label;
            UnityEngine.GameObject descriptionObject = MineriaExtensions.GetChild(UIObject, StringTable.Get(-474639503));
            descriptionObject.SetActive(true);
            // The label width is set to ViewSize.x - 150 before the text, so the printed size read
            // below reflects text wrapped at that width.
            label = MineriaExtensions.GetChild<UILabel>(descriptionObject, new object[]{StringTable.Get(-474631528), StringTable.Get(-474624897)});
            UIWidget background;
            UnityEngine.GameObject listObject;
            ((UIWidget)label).width = (int)(listView.ViewSize.x - 150f);
            label.text = Localization.Get(Schedule.TimeOffsets.DescriptionKey);
            // x is minus half the width, using integer division before the float cast. A 1190-wide
            // label sits at x -595 and y -40.
            label.transform.localPosition = new UnityEngine.Vector3((float)(((UIWidget)label).width / -2), -40f, 0f);
            background = MineriaExtensions.GetChild<UIWidget>(descriptionObject, StringTable.Get(-474631528));
            // The background is 100 taller than the printed text, so it grows with longer
            // descriptions.
            background.height = (int)label.printedSize.y + 100;
            background.width = (int)listView.ViewSize.x - 70;
            listObject = MineriaExtensions.GetChild(UIObject, StringTable.Get(-474639513));
            // The shift is relative (-=), so each call of this method moves the list further down.
            // The constructor calls it once.
            listObject.transform.localPosition -= new UnityEngine.Vector3(0f, (float)(background.height + 128), 0f);
        } else {
            MineriaExtensions.GetChild(UIObject, StringTable.Get(-474639503)).SetActive(false);
        }
    }
    /// <summary>
    /// Fills the header from the schedule's TimeOffsets: localized name, localized subtitle and
    /// icon prefab name. Then it places the amount group according to the guild flag, and finishes
    /// by refreshing the amount and the timer state.
    /// </summary>
    private void UpdateHeader() {
        MineriaExtensions.GetChild<UILabel>(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474622391)}).text = Localization.Get(Schedule.TimeOffsets.NameKey);
        MineriaExtensions.GetChild<UILabel>(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474639269), StringTable.Get(-474639961)}).text = Localization.Get(Schedule.TimeOffsets.SubtitleKey);
        MineriaExtensions.GetChild<Mineria.GUI.UIPrefabLoader>(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474635681)}).Prefab = Schedule.TimeOffsets.IconName;
        // Guild events move the amount group to x -80 to make room for the guild button and show
        // that button. Other events put the group at x -30 and hide the button.
        if (Schedule.TimeOffsets.IsGuild) {
            MineriaExtensions.GetChild(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474640052)}).transform.localPosition = new UnityEngine.Vector3(-80f, -190f, 0f);
            MineriaExtensions.GetChild(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474640052), StringTable.Get(-474639587)}).SetActive(true);
        } else {
            MineriaExtensions.GetChild(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474640052)}).transform.localPosition = new UnityEngine.Vector3(-30f, -190f, 0f);
            MineriaExtensions.GetChild(UIObject, new object[]{StringTable.Get(-474636089), StringTable.Get(-474624897), StringTable.Get(-474640052), StringTable.Get(-474639587)}).SetActive(false);
        }
        SetAmount(Amount);
        OnUpdate();
    }
    /// <summary>
    /// The list view is destroyed and its field cleared before the base disposal runs.
    /// </summary>
    protected override void _DisposeInternal() {
        ResourceHelper.DestroyAndClear<Mineria.GUI.VirtualizedListView2>(ref listView);
        base._DisposeInternal();
    }
    private sealed partial class ClickContext {
        /// <summary>
        /// The tab bar whose SelectIndex both handlers call.
        /// </summary>
        internal TabBar Source;
        /// <summary>
        /// The panel whose schedule decides which tab index each button selects.
        /// </summary>
        internal TimedEventPanel Owner;
        public ClickContext() {
        }
        /// <summary>
        /// In LeaderboardPanel's tab order: the details button goes to the tab with the event's
        /// goals or banners (MemberListControl2, or ReinforcementPanel's list in an event without
        /// a leaderboard), the guild button to MemberListControl's guild and member lists.
        /// </summary>
        internal void OnDetailsClicked(UnityEngine.GameObject sender) {
            // Index 1 for leaderboard events, 2 otherwise. OnGuildButtonClicked uses the opposite
            // pair, so the two buttons never select the same tab.
            Source.SelectIndex(Owner.Schedule.TimeOffsets.IsLeaderboard ? 1 : 2);
        }
        internal void OnGuildButtonClicked(UnityEngine.GameObject sender) {
            Source.SelectIndex(Owner.Schedule.TimeOffsets.IsLeaderboard ? 2 : 1);
        }
    }
}
internal sealed partial class MilestoneRewardsView : Mineria.Data.DisposableObject {
    /// <summary>
    /// Root widget under which all slots, buttons and labels are looked up by path.
    /// </summary>
    private UIWidget widget;
    /// <summary>
    /// Wires six click handlers: three claim handlers on the objects RefreshView treats as slots,
    /// and three open handlers on the objects it treats as buttons, in first, second, third order.
    /// </summary>
    public MilestoneRewardsView(UIWidget rootWidget) {
        widget = rootWidget;
        MineriaExtensions.GetEventListener(MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474645069)})).onClick = new UIEventListener.VoidDelegate(OnClaimFirstClicked);
        MineriaExtensions.GetEventListener(MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474645120)})).onClick = new UIEventListener.VoidDelegate(OnClaimSecondClicked);
        MineriaExtensions.GetEventListener(MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474645103)})).onClick = new UIEventListener.VoidDelegate(OnClaimThirdClicked);
        MineriaExtensions.GetEventListener(MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474644890)})).onClick = new UIEventListener.VoidDelegate(OnOpenFirstClicked);
        MineriaExtensions.GetEventListener(MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474644914)})).onClick = new UIEventListener.VoidDelegate(OnOpenSecondClicked);
        MineriaExtensions.GetEventListener(MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474644906)})).onClick = new UIEventListener.VoidDelegate(OnOpenThirdClicked);
    }
    public UIWidget GetWidget() {
        return widget;
    }
    /// <summary>
    /// Reads all values from EventRewardSet.Current. It writes the unlock date and the tier into
    /// four labels, then updates three slot and button pairs from MilestoneRewards indices 0, 1 and
    /// 2. A missing index passes null, and rewards past the third are not shown.
    /// </summary>
    public void RefreshView() {
        // The date is formatted with the current culture's short date pattern, so its text differs
        // between locales.
        MineriaExtensions.GetChild<UILabel>((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474642339)}).text = TextHelper.FormatLocalized(StringTable.Get(-474644930), new object[]{EventRewardSet.Current.UnlockTime.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern)});
        MineriaExtensions.GetChild<UILabel>((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474644964)}).text = TextHelper.FormatLocalized(StringTable.Get(-474644756), new object[]{EventRewardSet.Current.Tier});
        MineriaExtensions.GetChild<UILabel>((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474635488)}).text = TextHelper.FormatLocalized(StringTable.Get(-474644787), new object[]{EventRewardSet.Current.Tier});
        // The tier appears in three labels: two localized texts and one plain number using the
        // shared number format.
        MineriaExtensions.GetChild<UILabel>((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474641432), StringTable.Get(-474631756)}).text = EventRewardSet.Current.Tier.ToString(StringTable.Get(-474631807));
        TextTemplate[] rewards = EventRewardSet.Current.MilestoneRewards;
        UnityEngine.GameObject firstSlot = MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474645069)});
        UnityEngine.GameObject firstButton = MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474644890)});
        TextTemplate firstReward;
        if (rewards.Length > 0) {
            firstReward = rewards[0];
        } else {
            firstReward = null;
        }
        UpdateRewardSlot(firstSlot, firstButton, firstReward);
        UnityEngine.GameObject secondSlot = MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474645120)});
        UnityEngine.GameObject secondButton = MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474644914)});
        TextTemplate secondReward;
        if (rewards.Length > 1) {
            secondReward = rewards[1];
        } else {
            secondReward = null;
        }
        UpdateRewardSlot(secondSlot, secondButton, secondReward);
        UnityEngine.GameObject thirdSlot = MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474645103)});
        UnityEngine.GameObject thirdButton = MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)widget, new object[]{StringTable.Get(-474644906)});
        TextTemplate thirdReward;
        if (rewards.Length > 2) {
            thirdReward = rewards[2];
        } else {
            thirdReward = null;
        }
        UpdateRewardSlot(thirdSlot, thirdButton, thirdReward);
    }
    protected override void _DisposeInternal() {
    }
    /// <summary>
    /// Copies the index and the current reward array into a context. When the index is in range, it
    /// opens the referral gift dialog with a null gift and sends a request carrying that reward's
    /// key. The response goes to claim.OnClaimed. An index past the array end does nothing.
    /// </summary>
    private void ClaimReward(int index) {
        MilestoneRewardsView.MilestoneContext milestone = new MilestoneRewardsView.MilestoneContext();
        milestone.Index = index;
        milestone.Rewards = EventRewardSet.Current.MilestoneRewards;
        if (milestone.Rewards.Length > milestone.Index) {
            MilestoneRewardsView.RewardClaimContext claim = new MilestoneRewardsView.RewardClaimContext();
            claim.Context = milestone;
            // The dialog is kept in the claim context so the deferred response can update or close
            // this same dialog instance.
            claim.Result = ReferralGiftDialog.OpenReferralGift((GiftOffer)null);
            new ArmyListWindow().WithRequest(new AccountRequestBody(){Key = milestone.Rewards[milestone.Index].Key}).SetDeferredHandler(new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(claim.OnClaimed));
        }
    }
    /// <summary>
    /// Looks up the player's gift for the reward's key and player id, and opens the gift dialog
    /// only when one exists. An out-of-range index or a missing gift ends silently.
    /// </summary>
    private void OpenGift(int index) {
        TextTemplate[] rewards = EventRewardSet.Current.MilestoneRewards;
        if (rewards.Length > index) {
            GiftOffer gift = Player.Current.Gifts.FindReferralReward(rewards[index].Key, Player.Current.Id);
            if (gift != null) {
                ReferralGiftDialog.OpenReferralGift(gift);
            }
        }
    }
    /// <summary>
    /// Returns 0 while the player's referred user count is below reward.Amount. Once the count is
    /// reached, it returns 2 when no gift is found for the key and 1 when one is. For Amount 5: a
    /// count of 3 gives 0; a count of 5 gives 2 without a gift and 1 with one.
    /// </summary>
    private int GetRewardState(TextTemplate reward) {
        int state = 0;
        if (Player.Current.ReferredUserCount >= reward.Amount) {
            state = 2;
            if (Player.Current.Gifts.FindReferralReward(reward.Key, Player.Current.Id) != null) {
                state = 1;
            }
        }
        return state;
    }
    /// <summary>
    /// Maps each reward state onto the slot and button. In state 0, the slot's child is hidden and
    /// the button's collider, sprite and child are off. In state 1, only the button is clickable.
    /// In state 2, only the slot's child shows. A null reward deactivates both objects, and the
    /// non-null branch does not reactivate them.
    /// </summary>
    private void UpdateRewardSlot(UnityEngine.GameObject slot, UnityEngine.GameObject button, TextTemplate reward) {
        if (reward != null) {
            switch (GetRewardState(reward)) {
            case 0:
                MineriaExtensions.GetChild(slot, StringTable.Get(-474644830)).SetActive(false);
                ((UnityEngine.Collider)button.GetComponent<UnityEngine.BoxCollider>()).enabled = false;
                ((UnityEngine.Behaviour)button.GetComponent<UISprite>()).enabled = false;
                MineriaExtensions.GetChild(button, StringTable.Get(-474635757)).SetActive(false);
                break;
            case 1:
                MineriaExtensions.GetChild(slot, StringTable.Get(-474644830)).SetActive(false);
                ((UnityEngine.Collider)button.GetComponent<UnityEngine.BoxCollider>()).enabled = true;
                ((UnityEngine.Behaviour)button.GetComponent<UISprite>()).enabled = true;
                MineriaExtensions.GetChild(button, StringTable.Get(-474635757)).SetActive(true);
                break;
            case 2:
                MineriaExtensions.GetChild(slot, StringTable.Get(-474644830)).SetActive(true);
                ((UnityEngine.Collider)button.GetComponent<UnityEngine.BoxCollider>()).enabled = false;
                ((UnityEngine.Behaviour)button.GetComponent<UISprite>()).enabled = false;
                MineriaExtensions.GetChild(button, StringTable.Get(-474635757)).SetActive(false);
                break;
            }
            // Level uses the shared number format; the next label shows the localized required
            // amount.
            MineriaExtensions.GetChild<UILabel>(button, StringTable.Get(-474628465)).text = reward.Level.ToString(StringTable.Get(-474631807));
            MineriaExtensions.GetChild<UILabel>(button, StringTable.Get(-474624785)).text = TextHelper.FormatLocalized(StringTable.Get(-474644804), new object[]{reward.Amount});
            // Anchors are reset after the texts change so the button's layout follows the new
            // label sizes.
            WidgetLayoutHelper.ResetAnchors(button);
        } else {
            slot.SetActive(false);
            button.SetActive(false);
        }
    }
    /// <summary>
    /// The three claim handlers differ only in the index they pass, 0 to 2, matching the slot order
    /// in RefreshView.
    /// </summary>
    private void OnClaimFirstClicked(UnityEngine.GameObject sender) {
        ClaimReward(0);
    }
    private void OnClaimSecondClicked(UnityEngine.GameObject sender) {
        ClaimReward(1);
    }
    private void OnClaimThirdClicked(UnityEngine.GameObject sender) {
        ClaimReward(2);
    }
    /// <summary>
    /// The three open handlers pass indexes 0 to 2 to OpenGift, in the same order as the claim
    /// handlers.
    /// </summary>
    private void OnOpenFirstClicked(UnityEngine.GameObject sender) {
        OpenGift(0);
    }
    private void OnOpenSecondClicked(UnityEngine.GameObject sender) {
        OpenGift(1);
    }
    private void OnOpenThirdClicked(UnityEngine.GameObject sender) {
        OpenGift(2);
    }
    private sealed partial class RewardClaimContext {
        /// <summary>
        /// The gift dialog opened by ClaimReward before the request was sent.
        /// </summary>
        internal ReferralGiftDialog Result;
        /// <summary>
        /// The milestone index and reward array captured when the claim began.
        /// </summary>
        internal MilestoneRewardsView.MilestoneContext Context;
        public RewardClaimContext() {
        }
        /// <summary>
        /// The gift dialog opened empty shows the claimed gift, or closes when the claim fails.
        /// </summary>
        internal void OnClaimed(BuildingUpgradeCompletedTask response, ManagedSocket socket) {
            // The dialog is given response.Research only when BaseResponse.SUCCESS accepts the
            // response.
            if (Mineria.Network.BaseResponse.SUCCESS(response)) {
                Result.SetSelection(response.Research);
            } else {
                Result.CloseDialog();
            }
        }
    }
    /// <summary>
    /// Keeps the reward array as read at claim time, together with the chosen index, for the claim
    /// request.
    /// </summary>
    private sealed class MilestoneContext {
        internal TextTemplate[] Rewards;
        internal int Index;
        public MilestoneContext() {
        }
    }
}
public sealed partial class TroopTrainingDialog3 : ControlRowDialog {
    /// <summary>
    /// One control per entry in LevelTable2.Current.Levels, kept in the sorted order from
    /// _InitializeDialog.
    /// </summary>
    private TroopEntryControl[] troopControls;
    private CityBase city;
    private Building building;
    /// <summary>
    /// The troop queue being edited. TryAddTroops and the slider callbacks add to and remove from
    /// this list, and the space and cost limits are computed from it.
    /// </summary>
    private Mineria.Data.ObservableList<SH.Model.Troop> troops;
    /// <summary>
    /// At most one slider exists at a time. ShowSliderFor replaces it, and the slider's close
    /// handler clears this field.
    /// </summary>
    private SliderDialog slider;
    public TroopTrainingDialog3() {
    }
    /// <summary>
    /// Sets the dialog's modes, then builds one control per Levels row using the unit id of that
    /// row's first entry. Only controls the player owns stay active. The controls are sorted, key
    /// bindings are given to the active ones, and all controls are laid out.
    /// </summary>
    protected void _InitializeDialog(CityBase cityBase, Building trainingBuilding, Mineria.Data.ObservableList<SH.Model.Troop> troopList, int dismissLayer) {
        _animation = Mineria.GUI.UIDialog.AnimationType.None;
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.BottomHalf;
        _lightDismissLayer = dismissLayer;
        city = cityBase;
        building = trainingBuilding;
        troops = troopList;
        // Each row's element [0] is read, so every Levels row needs at least one entry.
        troopControls = new TroopEntryControl[LevelTable2.Current.Levels.Length];
        for (int i = 0; i < LevelTable2.Current.Levels.Length; i++) {
            troopControls[i] = new TroopEntryControl(GetScrollViewObject(), building, city.GetTile(LevelTable2.Current.Levels[i][0].unitId, 0));
            // A selection adds troops through OnTroopPressed; the deselected event opens unit
            // details or a disabled message.
            troopControls[i].AddSelectedHandler(new System.EventHandler(OnTroopPressed));
            troopControls[i].AddDeselectedHandler(new System.EventHandler(OnTroopDetailsRequested));
            troopControls[i].UIObject.SetActive(troopControls[i].IsOwnedByPlayer());
        }
        // Sorts by each troop's count ascending. Array.Sort is not stable, so controls with equal
        // counts may come out in any order.
        System.Array.Sort<TroopEntryControl>(troopControls, CompareTroopControls);
        // Counts only active controls, so hidden ones leave no gaps. If the second of five is
        // hidden, the others get indices 0 to 3.
        int visibleIndex = 0;
        for (int i = 0; i < troopControls.Length; i++) {
            if (troopControls[i].UIObject.activeSelf) {
                KeyBinding.TriggerBinding(troopControls[i].UIObject, troopControls[i].UIObject, new UnityEngine.Vector3(-80f, 118f, 0f), visibleIndex);
                visibleIndex++;
            }
        }
        LayoutControls((Mineria.GUI.UIControl[])troopControls, 280, 200, 40, 240, 0, 1100);
    }
    /// <summary>
    /// Opens the slider for the first control whose unit id matches troopType. With no controls or
    /// no match, nothing happens.
    /// </summary>
    public void SelectTroopByType(int troopType) {
        if (troopControls != null) {
            for (int i = 0; i < troopControls.Length; i++) {
                if (troopControls[i] != null && troopControls[i].GetTroopInfo() != null && troopControls[i].GetTroopInfo().unitId == troopType) {
                    this.ShowSliderFor(troopControls[i]);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Reuses the open slider when GetRequiredCount equals this unit's id. Otherwise it destroys
    /// the old slider and computes the largest count the slider may reach. The count starts from
    /// the building's and city's free space plus the count of this type already queued, then is
    /// limited by each resource the unit costs.
    /// </summary>
    private void ShowSliderFor(TroopEntryControl control) {
        TroopTrainingDialog3.TroopSlotContext slot = new TroopTrainingDialog3.TroopSlotContext();
        slot.Button = control;
        slot.Dialog = this;
        // When no slider is open, or the open one reports a different value than this unit's id, a
        // new slider is built.
        if (slider == null || slider.GetRequiredCount() != slot.Button.GetTroopInfo().unitId) {
            ResourceHelper.DestroyAndClear<SliderDialog>(ref slider);
            long maxCount;
            ResourceCost cost;
            long existingCount;
            long usedSpace = SH.Model.Troop.CalculateUnitSpace(troops, city);
            // Free building space divided by unit space, plus the units of this type already
            // queued, since the slider value covers those too. With CreatedAt 100, usedSpace 40,
            // UnitSpace 5 and 4 queued, this gives 60 / 5 + 4 = 16.
            maxCount = (building.Info.CreatedAt - usedSpace) / slot.Button.GetTroopInfo().UnitSpace + SH.Model.Troop.GetTroopCountByType(troops, slot.Button.GetTroopInfo().unitId);
            // The same sum for city capacity. Continuing the example, a capacity of 70 gives 30 /
            // 5 + 4 = 10, so the minimum becomes 10.
            maxCount = System.Math.Min(maxCount, (city.AvailableTroopCapacity - usedSpace) / slot.Button.GetTroopInfo().UnitSpace + SH.Model.Troop.GetTroopCountByType(troops, slot.Button.GetTroopInfo().unitId));
            cost = building.CalculateTroopCost((System.Collections.Generic.IList<SH.Model.Troop>)troops);
            existingCount = SH.Model.Troop.GetTroopCountByType(troops, slot.Button.GetTroopInfo().unitId);
            // This type's share is removed from the queue cost, so the checks below compare each
            // resource against what the other queued types use. With 4 queued at 10 gold each and
            // a total of 140, 100 remains.
            if (existingCount > 0L) {
                cost.Crystal -= slot.Button.GetTroopInfo().unitTemplate.Crystal * existingCount;
                cost.Mithril -= slot.Button.GetTroopInfo().unitTemplate.Mithril * existingCount;
                cost.Gold -= slot.Button.GetTroopInfo().unitTemplate.Gold * existingCount;
                cost.Tokens -= slot.Button.GetTroopInfo().unitTemplate.Tokens * existingCount;
            } else if (troops.Count >= building.Info.UpdatedAt) {
                maxCount = 0L;
            }
            if (slot.Button.GetTroopInfo().unitTemplate.Gold > 0L) {
                // With 500 gold available and 100 used by other types, a 10-gold unit allows 40.
                // The earlier 10 stays the minimum.
                maxCount = System.Math.Min(maxCount, (city.GoldAvailable - cost.Gold) / slot.Button.GetTroopInfo().unitTemplate.Gold);
            }
            if (slot.Button.GetTroopInfo().unitTemplate.Crystal > 0L) {
                maxCount = System.Math.Min(maxCount, (city.CrystalAvailable - cost.Crystal) / slot.Button.GetTroopInfo().unitTemplate.Crystal);
            }
            if (slot.Button.GetTroopInfo().unitTemplate.Mithril > 0L) {
                maxCount = System.Math.Min(maxCount, (city.MithrilAvailable - cost.Mithril) / slot.Button.GetTroopInfo().unitTemplate.Mithril);
            }
            // Tokens limit the count only when the building has an energy cap. Energy values are
            // scaled, and the float minimum is truncated by the cast.
            if (slot.Button.GetTroopInfo().unitTemplate.Tokens > 0L && building.HasEnergyCap) {
                maxCount = (long)System.Math.Min((float)maxCount, (building.Energy - building.ScaleEnergyCost(cost.Tokens)) / building.ScaleEnergyCost(slot.Button.GetTroopInfo().unitTemplate.Tokens));
            }
            // Limits that came out negative, for example when usedSpace already exceeds capacity,
            // become 0.
            maxCount = System.Math.Max(0L, maxCount);
            // The control's world position is turned into screen coordinates divided by the manual
            // scale. The slider's 200 by 200 rect is centred on that point.
            UnityEngine.Vector3 screenPosition = UICamera.currentCamera.WorldToScreenPoint(slot.Button.UIObject.transform.position) / AppEnvironment.GetManualScale();
            slider = SliderDialog.Show(new UnityEngine.Rect(screenPosition.x - 100f, screenPosition.y - 100f, 200f, 200f), SliderDialog.SliderPosition.SLIDER_TOP, slot.Button.GetTroopInfo().unitId, maxCount, troops);
            // Value changes go to the queue as deltas. Closing the slider only clears the field,
            // so the next press builds a fresh one.
            slider.AddValueListener(new SliderDialog.ValueChangedHandler(slot.OnSliderUpdated));
            slider.OnDialogClosed += new Mineria.GUI.UIDialog.OnDialogClosedHandler(slot.OnSliderUpdated);
        }
    }
    /// <summary>
    /// Shows the unit's details unless the unit is disabled, in which case a localized message
    /// appears instead.
    /// </summary>
    private void OnTroopDetailsRequested(object sender, System.EventArgs e) {
        TroopEntryControl control = sender as TroopEntryControl;
        if (!control.GetTroopInfo().IsDisabled) {
            UnitDetailDialog.ShowFor(control.GetTroopInfo());
        } else {
            MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474659654)));
        }
    }
    /// <summary>
    /// Checks limits in a fixed order: a free queue slot (or this type already queued), city
    /// capacity, building space, energy when capped, then crystal, mithril and gold. The first
    /// failure shows its own message and returns false. Only when every check passes is the troop
    /// added and true returned.
    /// </summary>
    private bool TryAddTroops(UnitData unit, long count) {
        bool added = false;
        if (troops.Count < building.Info.UpdatedAt || SH.Model.Troop.GetTroopCountByType(troops, unit.unitId) > 0L) {
            long usedSpace = SH.Model.Troop.CalculateUnitSpace(troops, city);
            if (usedSpace + unit.UnitSpace * count <= city.AvailableTroopCapacity) {
                if (usedSpace + unit.UnitSpace * count <= building.Info.CreatedAt) {
                    // The cost is the current queue's cost plus count times each unit price.
                    // Adding 3 units at 20 gold to a queue costing 100 gold requires 160 gold.
                    ResourceCost cost = building.CalculateTroopCost((System.Collections.Generic.IList<SH.Model.Troop>)troops);
                    cost.Crystal += unit.unitTemplate.Crystal * count;
                    cost.Mithril += unit.unitTemplate.Mithril * count;
                    cost.Gold += unit.unitTemplate.Gold * count;
                    cost.Tokens += unit.unitTemplate.Tokens * count;
                    // Without an energy cap, the energy test passes whatever the energy level.
                    if (building.Energy >= building.ScaleEnergyCost(cost.Tokens) || !building.HasEnergyCap) {
                        if (city.CrystalAvailable >= cost.Crystal) {
                            if (city.MithrilAvailable >= cost.Mithril) {
                                if (city.GoldAvailable >= cost.Gold) {
                                    SH.Model.Troop.AddTroop(troops, new SH.Model.Troop(){Type = unit.unitId, Amount = count});
                                    added = true;
                                } else {
                                    MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474659899)));
                                }
                            } else {
                                MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474659968)));
                            }
                        } else {
                            MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474659935)));
                        }
                    } else {
                        MessageDialog2.ShowMessage(TextHelper.FormatLocalized(StringTable.Get(-474659741), new object[]{building.Info.Name}));
                    }
                } else {
                    MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NO_TRAINING_SPACE);
                }
            } else {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NO_TROOP_CAPACITY);
            }
        } else {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NO_TRAINING_SLOT);
        }
        return added;
    }
    /// <summary>
    /// Ignored when there is no building. Disabled units, units with level 0 and units needing a
    /// higher building level each get a message and add nothing. Otherwise the count is computed
    /// and TryAddTroops runs, and a failed add resets the press-and-hold component.
    /// </summary>
    private void OnTroopPressed(object sender, System.EventArgs e) {
        if (building != null) {
            TroopEntryControl control = sender as TroopEntryControl;
            Mineria.GUI.PressAndHold pressAndHold = control.UIObject.GetComponent<Mineria.GUI.PressAndHold>();
            bool added = false;
            if (!control.GetTroopInfo().IsDisabled) {
                if (control.GetTroopInfo().level > 0) {
                    // The unit's Reward value is compared against the building's level. The else
                    // branch names the required building and that value.
                    if (control.GetTroopInfo().unitTemplate.Reward <= building.Level) {
                        long count = 1L;
                        long usedSpace = SH.Model.Troop.CalculateUnitSpace(troops, city);
                        // After more than one second of holding, up to 10 are added, bounded by
                        // free city capacity and free building space in units. With 30 free
                        // capacity, 100 free building space and UnitSpace 5, the count is min(10,
                        // 6, 20) = 6.
                        if (pressAndHold.TimeElapsed > 1f) {
                            count = System.Math.Min(10L, (city.AvailableTroopCapacity - usedSpace) / control.GetTroopInfo().UnitSpace);
                            count = System.Math.Min(count, (building.Info.CreatedAt - usedSpace) / control.GetTroopInfo().UnitSpace);
                            // The count never drops below 1, so TryAddTroops still runs and shows
                            // the matching message when no space is left.
                            count = System.Math.Max(1L, count);
                        }
                        // While held, the slider opens and the computed count is still added in
                        // the same call.
                        if (pressAndHold.IsHolding) {
                            this.ShowSliderFor(control);
                        }
                        added = this.TryAddTroops(control.GetTroopInfo(), count);
                    } else {
                        MapObjectData requiredBuilding = FormationTable.Current.GetCell(control.GetTroopInfo().unitTemplate.Bonus, 1L);
                        MessageDialog2.ShowMessage(TextHelper.FormatLocalized(StringTable.Get(-474659686), new object[]{requiredBuilding.Name, control.GetTroopInfo().unitTemplate.Reward}));
                    }
                } else {
                    MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474659469)), (object)control.GetTroopInfo().Name));
                }
            } else {
                MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474659654)));
            }
            if (!added) {
                pressAndHold.Reset();
            }
        }
    }
    /// <summary>
    /// The slider is destroyed first, then each troop control is disposed. This expects
    /// _InitializeDialog to have filled troopControls.
    /// </summary>
    protected override void _DestroyDialog() {
        ResourceHelper.DestroyAndClear<SliderDialog>(ref slider);
        for (int i = 0; i < troopControls.Length; i++) {
            troopControls[i].Dispose();
        }
        base._DestroyDialog();
    }
    /// <summary>
    /// The four arguments follow the order of _InitializeDialog's parameters.
    /// </summary>
    public static TroopTrainingDialog3 Open(CityBase cityBase, Building trainingBuilding, Mineria.Data.ObservableList<SH.Model.Troop> troopList, int dismissLayer) {
        return Mineria.GUI.UIDialog.CreateDialog<TroopTrainingDialog3>(GameViewHelper.GetRootObject(), StringTable.Get(-474659542), (object)cityBase, (object)trainingBuilding, (object)troopList, (object)dismissLayer);
    }
    /// <summary>
    /// Ascending order by the troop info's count field.
    /// </summary>
    private static int CompareTroopControls(TroopEntryControl first, TroopEntryControl second) {
        return first.GetTroopInfo().count.CompareTo(second.GetTroopInfo().count);
    }
    private sealed partial class TroopSlotContext {
        internal TroopEntryControl Button;
        internal TroopTrainingDialog3 Dialog;
        public TroopSlotContext() {
        }
        /// <summary>
        /// The slider reports the change of the queued count; its maximum already holds the
        /// space and cost limits.
        /// </summary>
        internal void OnSliderUpdated(long delta) {
            // A zero delta also goes through AddTroop, with an amount of 0. Negative deltas remove
            // the absolute amount of this unit type.
            if (delta >= 0L) {
                SH.Model.Troop.AddTroop(Dialog.troops, new SH.Model.Troop(){Type = Button.GetTroopInfo().unitId, Amount = delta});
            } else {
                SH.Model.Troop.RemoveTroop(Dialog.troops, new SH.Model.Troop(){Type = Button.GetTroopInfo().unitId, Amount = -delta}, true);
            }
        }
        /// <summary>
        /// Called when the slider closes. It clears the dialog's reference without destroying
        /// anything, so ShowSliderFor builds a new slider next time.
        /// </summary>
        internal void OnSliderUpdated(Mineria.GUI.UIDialog sender) {
            Dialog.slider = null;
        }
    }
}
public sealed partial class MapCellDialog3 : AnchoredPopupDialog {
    /// <summary>
    /// The map cell this popup acts on. OnCellInfoReceived replaces it with the server's copy
    /// before the army is sent.
    /// </summary>
    private SH.Model.MapCell cell;
    /// <summary>
    /// Closed and cleared in _DestroyDialog when set.
    /// </summary>
    private HintDialog hintDialog;
    public MapCellDialog3() {
    }
    /// <summary>
    /// Builds a single-button popup whose label shows the gold cost for the main city's hall level,
    /// sets the message, and lays the popup out around the given bounds. The laid-out bounds are
    /// kept in the context for PositionDialog.
    /// </summary>
    protected void _InitializeDialog(UnityEngine.Rect bounds, SH.Model.MapCell mapCell) {
        MapCellDialog3.DialogInitContext context = new MapCellDialog3.DialogInitContext();
        context.Dialog = this;
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.BottomHalf;
        _animation = Mineria.GUI.UIDialog.AnimationType.Expand;
        cell = mapCell;
        UIWidget[] buttons = AnchoredPopupDialog.CreateButtons(DialogObject, new AnchoredPopupDialog.ButtonSpec[]{new AnchoredPopupDialog.ButtonSpec(){ObjectPath = StringTable.Get(-474666535), OnPressed = new System.Action(context.OnButtonPressed)}});
        // This is the same tier value SendArmy charges as its gold cost, so the button shows the
        // price.
        MineriaExtensions.GetChild<UILabel>((UnityEngine.MonoBehaviour)buttons[0], new object[]{StringTable.Get(-474631756)}).text = GameSettings2.GetTierValue(GameSettings2.Current.ReferralRewardCounts, (int)Player.Current.MainCity.CityHall.Level).ToString(StringTable.Get(-474631807));
        this.SetMessage(Localization.Get(StringTable.Get(-474666567)));
        context.Bounds = this.LayoutPopup(bounds, buttons, 16f, 12f, 20f, 6f, AnchoredPopupDialog.ArrowSide.Auto);
        // Positioning runs later through UpdateManager, after LayoutPopup's result is stored in
        // the context.
        Mineria.Utils.UpdateManager.BeginInvoke(new System.Action(context.PositionDialog));
    }
    protected override void _DestroyDialog() {
        if (hintDialog != null) {
            hintDialog.CloseDialog();
            hintDialog = null;
        }
        base._DestroyDialog();
    }
    /// <summary>
    /// Allowed only while active marches number fewer than MaxMarchQueue; otherwise a notice shows
    /// the limit. A blocking dialog stays up until the cell's data arrives.
    /// </summary>
    private void RequestCellInfo() {
        if (Player.Current.Report.ActiveMarches.Count < Player.Current.MainCity.MaxMarchQueue) {
            MapCellDialog3.MarchContext march = new MapCellDialog3.MarchContext();
            march.Dialog = this;
            march.Request = BlockingDialog.CreateBlockingDialog();
            // The request carries the cell's continent id and its X and Y coordinates.
            new BuildingListPanel().WithRequest(new LordInfoRequest(){PlayerName = cell.Continent.Id, Season = cell.X, Count = cell.Y}).SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(march.OnCellInfoReceived));
        } else {
            MessageDialog2.ShowNotice(TextHelper.FormatLocalized(StringTable.Get(-474666763), new object[]{Player.Current.MainCity.MaxMarchQueue}));
        }
    }
    /// <summary>
    /// Reads the cost for the current hall level. When gold covers it, route markers are shown, the
    /// march request is sent with a random army name, and light-dismiss dialogs are cleared. When
    /// gold is short, a shortage dialog opens, and its close listener buys the missing gold and
    /// calls SendArmy again.
    /// </summary>
    private void SendArmy() {
        MapCellDialog3.ArmyCostContext costContext = new MapCellDialog3.ArmyCostContext();
        costContext.Dialog = this;
        costContext.Cost = GameSettings2.GetTierValue(GameSettings2.Current.ReferralRewardCounts, (int)Player.Current.MainCity.CityHall.Level);
        if (Player.Current.MainCity.GoldAvailable >= costContext.Cost) {
            TroopDeployDialog.ShowRouteMarkers(Player.Current.MainCity.MapLocation, cell.CenterMapLocation);
            new ChatHistoryRequest().WithRequest(new TroopTransferRequest(){Message = cell.Continent.Id, SourceCityId = cell.X, TargetCityId = cell.Y, SourceName = SH.Model.Army.GetRandomName()}).SetDeferredHandler(new ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback(costContext.OnArmySent));
            Mineria.GUI.UIDialog.ClearLightDismissDialogs();
        } else {
            // The missing gold goes through the ScoutTiers curve and is rounded up. With a cost of
            // 500 and 320 gold available, the curve receives 180.
            ResourceShortageDialog.Open((long)System.Math.Ceiling(GeometryUtil.InterpolateCurve(GameSettings2.Current.ScoutTiers, costContext.Cost - Player.Current.MainCity.GoldAvailable))).AddCloseListener(new System.Action(costContext.OnArmySent));
        }
    }
    /// <summary>
    /// The two arguments follow the order of _InitializeDialog's parameters.
    /// </summary>
    public static MapCellDialog3 Open(UnityEngine.Rect bounds, SH.Model.MapCell mapCell) {
        return Mineria.GUI.UIDialog.CreateDialog<MapCellDialog3>(GameViewHelper.GetRootObject(), StringTable.Get(-474624522), (object)bounds, (object)mapCell);
    }
    private sealed partial class DialogInitContext {
        /// <summary>
        /// Bounds returned by LayoutPopup, used by PositionDialog.
        /// </summary>
        internal UnityEngine.Rect Bounds;
        internal MapCellDialog3 Dialog;
        public DialogInitContext() {
        }
        internal void OnButtonPressed() {
            Dialog.RequestCellInfo();
        }
        /// <summary>
        /// Once the layout has settled the popup is centred on its laid-out bounds.
        /// </summary>
        internal void PositionDialog() {
            // The dialog may have closed before the deferred call runs; nothing is moved then.
            if (!Dialog.IsDisposed) {
                UnityEngine.Vector2 screen = AppEnvironment.GetManualScreenSize();
                // Converts the centre of the bounds into an offset from the screen centre and
                // keeps the current z. On a 1920 by 1080 screen, a centre of (1200, 700) gives
                // (240, 160).
                Dialog.DialogObject.transform.localPosition = new UnityEngine.Vector3(Bounds.center.x - screen.x / 2f, Bounds.center.y - screen.y / 2f, Dialog.DialogObject.transform.localPosition.z);
            }
        }
    }
    private sealed partial class MarchContext {
        internal BlockingDialog Request;
        internal MapCellDialog3 Dialog;
        public MarchContext() {
        }
        /// <summary>
        /// With the cell's current data the army is sent.
        /// </summary>
        internal void OnCellInfoReceived(MapCellResponse2 response, ManagedSocket socket) {
            // The blocking dialog closes whatever the outcome.
            Request.CloseDialog();
            // A null response, an error or a missing cell ends without sending an army.
            if (response != null && response.Error == null && response.Cell != null) {
                Dialog.cell = response.Cell;
                Dialog.SendArmy();
            }
        }
    }
    private sealed partial class ArmyCostContext {
        internal long Cost;
        internal MapCellDialog3 Dialog;
        public ArmyCostContext() {
        }
        /// <summary>
        /// As for other marches, the gold leaves the city only when the army was sent.
        /// </summary>
        internal void OnArmySent(ArmyBattleResponse response, ManagedSocket socket) {
            // The route markers shown by SendArmy are hidden whether or not the march succeeded.
            TroopDeployDialog.HideRouteMarkers(Player.Current.MainCity.MapLocation, Dialog.cell.CenterMapLocation);
            if (response.Error == null) {
                ContinentManager.Instance.UpdateArmy(response.ArmyData);
                Player.Current.Report.AddOrUpdateArmy(response.ArmyData);
                // Cost is the value captured when SendArmy ran, not recomputed here.
                Player.Current.MainCity.Gold -= Cost;
            }
        }
        /// <summary>
        /// The shortage dialog's confirm buys the missing gold and sends again.
        /// </summary>
        internal void OnArmySent() {
            // Buys only the shortfall, passed as the third amount with 0 for the first two, then
            // retries the send.
            Player.Current.MainCity.BuyResource(Player.Current, 0L, 0L, Cost - Player.Current.MainCity.GoldAvailable);
            Dialog.SendArmy();
        }
    }
}
/// <summary>
/// The StringKey attributes attach the keys "A" and "B" to the single label and the label array.
/// </summary>
public sealed class TextEntry {
    [StringKey("A")]
    public string Label;
    [StringKey("B")]
    public string[] Labels;
    public TextEntry() {
    }
}
/// <summary>
/// Binds ProfileUpdateRequest to PlayerSyncResponse under number 925, keeping the base class's
/// error handling.
/// </summary>
public sealed class CityInfoRequest2 : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse> {
    public CityInfoRequest2() : base(925, StringTable.Get(-474687030)) {
    }
}
/// <summary>
/// Number 801 with error display turned off, so failures surface only through the response.
/// </summary>
public sealed class UnitRequest : ServerRequest<MailActionRequest, Mineria.Network.BaseResponse> {
    public UnitRequest() : base(801, StringTable.Get(-474693308)) {
        SetShowErrors(false);
    }
}
/// <summary>
/// Number 163, carrying the same request body and response types as the milestone claim, with error
/// display turned off.
/// </summary>
public sealed class ClaimRewardRequest2 : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask> {
    public ClaimRewardRequest2() : base(163, StringTable.Get(-474691075)) {
        SetShowErrors(false);
    }
}
