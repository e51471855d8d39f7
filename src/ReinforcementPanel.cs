/// <summary>
/// Fills a panel of two virtualized reward lists for one TimedEvent. The constructor wires both
/// lists to the shared scroll view. It sets an optional heading from the event's alias. Then it
/// either renders straight away, for a closed or expired event with Priority 2, or asks the server
/// for fresh event data. The reply lands in OnRewardsLoaded, which replaces _event and calls
/// ShowRewards. ShowRewards picks a row factory and data source by event kind, toggles the
/// empty-state child, and for kingdom events shows a second list above the first.
/// </summary>
public sealed class ReinforcementPanel : Mineria.GUI.UIControl
{
    public ReinforcementPanel(UnityEngine.GameObject root, UIScrollView scrollView, TimedEvent timedEvent) : base(StringTable.igx(-474639826), root)
    {
        _event = timedEvent;
        _kingdomList = MineriaExtensions.GetChild<Mineria.GUI.VirtualizedListView2>(UIObject, new object[] { StringTable.igx(-474639862), StringTable.igx(-474639868) });
        _kingdomList.ScrollView = scrollView;
        _kingdomList.Panel = scrollView.GetComponent<UIPanel>();
        // Both lists get the manual screen size minus 580 by 128; on a 1920x1080 screen that is a
        // 1340x952 view.
        _kingdomList.ViewSize = AppEnvironment.GetManualScreenSize() - new UnityEngine.Vector2(580f, 128f);
        _rewardList = MineriaExtensions.GetChild<Mineria.GUI.VirtualizedListView2>(UIObject, new object[] { StringTable.igx(-474639639), StringTable.igx(-474639868) });
        _rewardList.ScrollView = scrollView;
        _rewardList.Panel = scrollView.GetComponent<UIPanel>();
        _rewardList.ViewSize = AppEnvironment.GetManualScreenSize() - new UnityEngine.Vector2(580f, 128f);
        // The heading is only overridden when the event has an alias. The count shown is the
        // number of thresholds, or 0 when Thresholds is null.
        if (!string.IsNullOrEmpty(timedEvent.TimeOffsets.Alias))
        {
            var giftCount = 0;
            if (_event.TimeOffsets.Rules.Thresholds != null)
            {
                giftCount = _event.TimeOffsets.Rules.Thresholds.Length;
            }

            // Turning the UILocalize off stops it from replacing the formatted text set on the
            // same label below.
            MineriaExtensions.GetChild<UILocalize>(UIObject, new object[]
            {
                StringTable.igx(-474639639),
                StringTable.igx(-474639868),
                StringTable.igx(-474639621)
            }).enabled = false;
            MineriaExtensions.GetChild<UILabel>(UIObject, new object[]
            {
                StringTable.igx(-474639639),
                StringTable.igx(-474639868),
                StringTable.igx(-474639621)
            }).text = Localization.Format(timedEvent.TimeOffsets.Alias, new object[] { giftCount });
        }

        if (_event.IsClosed || _event.IsExpired)
        {
            // Closed or expired events are never re-fetched. Priority 2 renders from the data
            // already held. Any other priority hides the child that ShowRewards and
            // OnRewardsLoaded also hide, and shows the empty-state child instead.
            if (_event.Priority == 2)
            {
                ShowRewards();
            }
            else
            {
                MineriaExtensions.GetChild(UIObject, new object[]
                {
                    StringTable.igx(-474639639),
                    StringTable.igx(-474639868),
                    StringTable.igx(-474639669)
                }).SetActive(false);
                MineriaExtensions.GetChild(UIObject, new object[]
                {
                    StringTable.igx(-474639639),
                    StringTable.igx(-474639868),
                    StringTable.igx(-474639621)
                }).SetActive(true);
            }
        }
        else
        {
            // Open events ask the server again, keyed by the event name. Rendering waits for
            // OnRewardsLoaded.
            new HeroRecruitRequest()
                .WithRequest(new KeyValueRequest { FirstValue = _event.Name })
                .SetDeferredHandler(new ServerRequest<KeyValueRequest, BatchResponse>.ResponseCallback(OnRewardsLoaded));
        }
    }

    /// <summary>
    /// Chooses the reward rows by event kind: solo events list Goals through ItemViewFactory2,
    /// guild events list Banners through ListItemFactory6. When neither branch applies, or its
    /// source is null, _rewardList.Data keeps whatever it held before.
    /// </summary>
    private void ShowRewards()
    {
        if (_event.TimeOffsets.IsSolo)
        {
            if (_event.Goals != null)
            {
                _rewardList.Factory = new ItemViewFactory2(OnLordItemClicked);
                _rewardList.Data = _event.Goals;
                MineriaExtensions.GetChild<UILabel>(UIObject, new object[]
                {
                    StringTable.igx(-474639639),
                    StringTable.igx(-474633488),
                    StringTable.igx(-474624785)
                }).text = Localization.Get(StringTable.igx(-474639675));
            }
        }
        else if (_event.TimeOffsets.IsGuild && _event.Banners != null)
        {
            _rewardList.Factory = new ListItemFactory6(OnGuildGiftClicked);
            _rewardList.Data = _event.Banners;
            MineriaExtensions.GetChild<UILabel>(UIObject, new object[]
            {
                StringTable.igx(-474639639),
                StringTable.igx(-474633488),
                StringTable.igx(-474624785)
            }).text = Localization.Get(StringTable.igx(-474639700));
        }

        MineriaExtensions.GetChild(UIObject, new object[]
        {
            StringTable.igx(-474639639),
            StringTable.igx(-474639868),
            StringTable.igx(-474639669)
        }).SetActive(false);
        // The empty-state child is shown for both a null data source and an empty one.
        if (_rewardList.Data == null || _rewardList.Data.Count == 0)
        {
            MineriaExtensions.GetChild(UIObject, new object[]
            {
                StringTable.igx(-474639639),
                StringTable.igx(-474639868),
                StringTable.igx(-474639621)
            }).SetActive(true);
        }

        // The kingdom list only appears for kingdom events that have Prizes or Rewards. Prizes win
        // when both are set.
        if (!_event.TimeOffsets.IsKingdom)
        {
            return;
        }

        if (_event.Rewards == null && _event.Prizes == null)
        {
            return;
        }

        _kingdomList.Factory = new KingdomItemFactory();
        if (_event.Prizes != null)
        {
            _kingdomList.Data = _event.Prizes;
        }
        else
        {
            _kingdomList.Data = _event.Rewards;
        }

        MineriaExtensions.GetChild(UIObject, StringTable.igx(-474639862)).SetActive(true);
        MineriaExtensions.GetChild<UILabel>(UIObject, new object[]
        {
            StringTable.igx(-474639862),
            StringTable.igx(-474633488),
            StringTable.igx(-474624785)
        }).text = Localization.Get(StringTable.igx(-474639690));
        var listWidget = MineriaExtensions.GetChild<UIWidget>(UIObject, new object[]
        {
            StringTable.igx(-474639862),
            StringTable.igx(-474639868)
        });
        // Moves the reward section below the kingdom section by the kingdom list's height plus
        // 120. With a height of 300, the reward section sits 420 units below the kingdom section's
        // position.
        MineriaExtensions.GetChild(UIObject, StringTable.igx(-474639639)).transform.localPosition = MineriaExtensions.GetChild(UIObject, StringTable.igx(-474639862)).transform.localPosition - new UnityEngine.Vector3(0f, (float)(listWidget.height + 120), 0f);
    }

    private void OnLordItemClicked(LordListItem2 item)
    {
        // Row indices start at 0 while levels start at 1, so row 0 looks up the rule for level 1.
        // No dialog opens when no rule matches.
        var offer = _event.TimeOffsets.FindRuleForLevel(item.Index + 1);
        if (offer == null)
        {
            return;
        }

        ReferralGiftDialog.OpenReferralGift(offer);
    }

    private void OnGuildGiftClicked(GuildGiftListItem item)
    {
        // Uses the same index-to-level mapping as OnLordItemClicked, so guild row 2 opens the rule
        // for level 3.
        var offer = _event.TimeOffsets.FindRuleForLevel(item.Index + 1);
        if (offer == null)
        {
            return;
        }

        ReferralGiftDialog.OpenReferralGift(offer);
    }

    protected override void _DisposeInternal()
    {
        // Both list views are destroyed and their fields cleared before the base control is
        // disposed.
        ResourceHelper.DestroyAndClear(ref _rewardList);
        ResourceHelper.DestroyAndClear(ref _kingdomList);
        base._DisposeInternal();
    }

    private void OnRewardsLoaded(BatchResponse response, ManagedSocket socket)
    {
        // The reply can arrive after the panel is gone. Touching UIObject then would act on a
        // disposed control.
        if (this.IsDisposed)
        {
            return;
        }

        MineriaExtensions.GetChild(UIObject, new object[]
        {
            StringTable.igx(-474639639),
            StringTable.igx(-474639868),
            StringTable.igx(-474639669)
        }).SetActive(false);
        if (Mineria.Network.BaseResponse.SUCCESS(response) && response.Entries != null && response.Entries.Length > 0)
        {
            // Only the first entry of a successful, non-empty reply is used. It replaces the event
            // passed to the constructor, so the click handlers then look up rules on the server's
            // copy.
            _event = response.Entries[0];
            ShowRewards();
            return;
        }

        // A failed reply, or one with no entries, leaves the lists unfilled and shows the
        // empty-state child.
        MineriaExtensions.GetChild(UIObject, new object[]
        {
            StringTable.igx(-474639639),
            StringTable.igx(-474639868),
            StringTable.igx(-474639621)
        }).SetActive(true);
    }

    private Mineria.GUI.VirtualizedListView2 _rewardList;
    private Mineria.GUI.VirtualizedListView2 _kingdomList;
    /// <summary>
    /// Starts as the constructor's event and may be swapped for the server's copy in
    /// OnRewardsLoaded.
    /// </summary>
    private TimedEvent _event;
}
