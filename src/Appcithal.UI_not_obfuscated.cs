/*
 * UI helpers and a shared event cache. ResourceDisplay keeps four numbers and pushes each into its
 * own named ResourceAnimation child. ItemSlotView fills an icon, an overlay and two labels from an
 * item's attributes. CountChoiceDialog and LordMembersDialog build scrollable lists inside
 * dialogs. EventStatCache is a process-wide singleton that holds timed events and server stats
 * keyed by id, snapshot arrays of both, and stats persisted to local storage. It prunes expired
 * events after every update and defers change notification through UpdateManager, with refreshes
 * requested through a timer and a server request.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using SH.GUI.Control;
using UnityEngine;

public sealed class ResourceDisplay :  DisposableObject {
    private long firstValue;
    private long secondValue;
    private long thirdValue;
    private long fourthValue;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool useShortNumbers;

    private ResourceAnimation resourceAnimation;
    private ResourceAnimation curPeopleAnimation;
    private ResourceAnimation maxPeopleAnimation;
    private ResourceAnimation maxResourceAnimation;
    /// <summary>
    /// Children are found by name. Only SetFourthValue checks its animation for null; the other
    /// setters expect their children to exist.
    /// </summary>
    public ResourceDisplay(GameObject parent) {
        curPeopleAnimation = parent.GetChild<ResourceAnimation>("RaCurPeople");
        maxPeopleAnimation = parent.GetChild<ResourceAnimation>("RaMaxPeople");
        maxResourceAnimation = parent.GetChild<ResourceAnimation>("RaMaxResource");
        resourceAnimation = parent.GetChild<ResourceAnimation>("RaResource");
    }

    public long GetFirstValue() {
        return firstValue;
    }
    public void SetFirstValue(long value) {
        firstValue = value;
        curPeopleAnimation.UpdateResource(firstValue, firstValue, 0.5f);
    }

    public long GetSecondValue() {
        return secondValue;
    }

    public void SetSecondValue(long value) {
        secondValue = value;
        maxPeopleAnimation.UpdateResource(secondValue, secondValue, 0.5f);
    }

    public long GetThirdValue() {
        return thirdValue;
    }

    public void SetThirdValue(long value) {
        thirdValue = value;
        // A negative value is shown through SetUnknownNumber instead of as a number.
        if (thirdValue < 0) {
            maxResourceAnimation.SetUnknownNumber();
        }
        else {
            maxResourceAnimation.UpdateResource(thirdValue, thirdValue, 0.5f);
        }
    }

    public long GetFourthValue() {
        return fourthValue;
    }

    public void SetFourthValue(long value) {
        fourthValue = value;
        if (resourceAnimation != null) {
            // Negative values show as unknown here too, checked before the short-number mode.
            if (fourthValue < 0) {
                resourceAnimation.SetUnknownNumber();
            }
            else if (UsesShortNumbers()) {
                // In short-number mode the value is rounded by RoundToTier against the current
                // RefundTable and set as text with thousands separators, with no animation.
                resourceAnimation.SetNumber(string.Format("{0:#,0}", GameSettings2.RoundToTier(GameSettings2.Current.RefundTable, fourthValue)));
            }
            else {
                resourceAnimation.UpdateResource(fourthValue, fourthValue, 0.5f);
            }
        }
    }

    public bool IsCountVisible() {
        return resourceAnimation.gameObject.activeSelf;
    }
    public void SetCountVisible(bool value) {
        resourceAnimation.gameObject.SetActive(value);
    }

    public bool UsesShortNumbers() {
        return useShortNumbers;
    }

    public void SetUseShortNumbers(bool value) {
        // Only affects later SetFourthValue calls; the number already shown is not redrawn.
        useShortNumbers = value;
    }

    protected override void _DisposeInternal() {

    }
}
public sealed class ItemSlotView {
    private Mineria.GUI.UIPrefabLoader iconLoader;
    private Mineria.GUI.UIPrefabLoader overlayLoader;
    private UILabel valueLabel;
    private UILabel countLabel;
    private ItemData item;
    public ItemSlotView(Mineria.GUI.UIPrefabLoader loader, UILabel aLabel, UILabel eLabel) {
        this.iconLoader = loader;
        this.valueLabel = aLabel;
        this.countLabel = eLabel;
    }

    public ItemData GetItem() {
        return this.item;
    }

    public void SetItem(ItemData value) {
        // Every call clears the icon, the overlay and both labels first. This way a null item, or
        // an item lacking an attribute, never leaves text or images from the previous item.
        this.iconLoader.Prefab = null;
        if (null != this.overlayLoader) {
            this.overlayLoader.Prefab = null;
        }
        if (null != this.valueLabel) {
            this.valueLabel.text = string.Empty;
        }
        if (null != this.countLabel) {
            this.countLabel.text = string.Empty;
        }

        this.item = value;

        if (value != null) {
            this.iconLoader.Prefab = value.Description;
            if(!string.IsNullOrEmpty(value.IconName)) {
                if (overlayLoader == null) {
                    // The overlay loader is made on first need as a clone of the icon loader one
                    // depth lower, then reused for later items.
                    overlayLoader = iconLoader.Clone();
                    overlayLoader.Depth--;
                }
                overlayLoader.Prefab = value.IconName;
            }
            // Attributes are tried in a fixed order and the first one found sets the text. The
            // order is 15 (buff items only, and only when positive), then 9, 18, 16 and 17. A buff
            // whose attribute 15 is 2500 shows "over: 2.5s".
            if (valueLabel != null) {
                ItemEffect ai = null;
                if (value.IsBuff) {
                    ai = value.FindAttribute(15);
                    if (ai != null && ai.Value > 0) {
                        valueLabel.text = string.Format("over: {0}s", ai.Value / 1000f);
                    } else {
                        // Clearing ai lets a buff with no positive attribute 15 fall through to
                        // the other attributes.
                        ai = null;
                    }
                }
                if (null == ai) {
                    ai = value.FindAttribute(9);
                    if (null != ai) {
                        valueLabel.text = TextHelper.FormatSecondsAs(ai.Value, TextHelper.DurationFormat.Short);
                    }
                }
                if (null == ai) {
                    ai = value.FindAttribute(18);
                    if (null != ai) {
                        // The "F00" format means fixed-point with zero decimal places.
                        valueLabel.text = ai.Value.ToString("F00");
                    }
                }
                if (null == ai) {
                    ai = value.FindAttribute(16);
                    if (null != ai) {
                        valueLabel.text = string.Format("{0}s", ai.Value);
                    }
                }
                if (null == ai) {
                    ai = value.FindAttribute(17);
                    if (null != ai) {
                        valueLabel.text = TextHelper.FormatSecondsAs(ai.Value, TextHelper.DurationFormat.Short);
                    }
                }
            }
            if (countLabel != null) {
                var ai = value.FindAttribute(20);
                // A count of 1 or less shows no text, and 3 shows "x3".
                if (ai != null && ai.Value > 1) {
                    countLabel.text = string.Format("x{0}", ai.Value);
                }
                else {
                    countLabel.text = string.Empty;
                }
            }
        }
    }
    public UnityEngine.GameObject GetLoadedObject() {
        return this.iconLoader.LoadedObject;
    }
}
public sealed class SelectionHighlight :  DisposableObject {
    private UnityEngine.SpriteRenderer spriteRenderer;
    public SelectionHighlight(UnityEngine.Transform parent) {
        var icon = ResourceHelper.LoadInstance("UI/Prefabs/SelectedIcon");
        // The instance is kept only through its SpriteRenderer, and GetGameObject reaches it
        // through that component.
        spriteRenderer = icon.GetComponent<SpriteRenderer>();
        icon.transform.parent = parent;
        icon.transform.localPosition = Vector3.zero;
        icon.transform.localScale = Vector3.one * 1.25f;
    }

    public GameObject GetGameObject() {
        return spriteRenderer.gameObject;
    }

    public SpriteRenderer GetSpriteRenderer() {
        return this.spriteRenderer;
    }

    protected override void _DisposeInternal() {
        // Only the reference is dropped; the instantiated object is left in the scene.
        this.spriteRenderer = null;
    }
}
public sealed class CountChoiceDialog : Mineria.GUI.UIDialog {
    private int selectedIndex;
    public CountChoiceDialog() {
    }

    public int GetSelectedIndex() {
        return selectedIndex;
    }

    protected void _InitializeDialog(int[] options, int selected) {
        // Each row is 560 by 128 units, and the window is 10 units wider than a row.
        int itemWidth = 560, itemHeight = 128;
        this._backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.BlockedAndTapToDismiss;
        this._fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
        this._position = Mineria.GUI.UIDialog.DefaultPosition.Upper;
        this.selectedIndex = selected;

        var bg = this.DialogObject.GetChild<UISprite>("WindowC");
        bg.width = itemWidth + 10;
        // The height fits every row plus 128 for the title, capped at the screen height minus 160.
        // Three options give 3 × 128 + 128 = 512 unless the screen is under 672 high.
        bg.height = (int)Math.Min(AppEnvironment.GetManualScreenSize().y - 160, itemHeight * options.Length + 128);

        var title = bg.GetChild<UILabel>("LabelTitle");
        title.text = Localization.Get("dialog_13246");

        // This is the visible row area below the title.
        int listHeight = bg.height - 128;

        var scrollView = this.DialogObject.GetChild<UIScrollView>("ScrollViewS");
        for (int i = 0; i < options.Length; i++) {
            var item = ResourceHelper.AddResourceChild("UI/Prefabs/Common/Dialog/Elements/Item_Unit", scrollView.gameObject);
            // Rows are laid downward from the top of that area. With listHeight 384, row 0 is
            // centred at 128, row 1 at 0 and row 2 at -128.
            item.transform.localPosition = new Vector3(-2, listHeight / 2 - itemHeight / 2 - itemHeight * i);
            item.GetChild<UILabel>("LabelTitle").text = Guild.GetRankName(options[i]);
            item.GetChild<UISprite>("IconUnit").spriteName = Guild.GetRankKey(options[i]);
            if(i == selectedIndex) {
                // The current choice is shown but cannot be clicked, so picking it again is
                // impossible.
                item.GetComponent<UIButton>().isEnabled = false;
            }
            var wid = item.GetComponent<UIWidget>();
            if(null != wid) {
                wid.width = itemWidth;
                wid.height = itemHeight;
            }
            // Copied into a local so each click handler captures its own index and not the loop
            // variable, which all iterations share.
            int unitIndex = i;
            item.GetEventListener().onClick = delegate (GameObject go) {
                // Records the choice before closing, so GetSelectedIndex returns it afterwards.
                // Dismissing by a tap outside keeps the index passed in.
                selectedIndex = unitIndex;
                this.CloseDialog();
            };
        }

        // Scrolls only when the selected row starts below the visible area. With listHeight 384
        // and selection 4, 512 > 384, so the view moves by 128 × 5 − 384 = 256.
        if(itemHeight * selectedIndex > listHeight) {
            scrollView.MoveRelative(new Vector3( 0, itemHeight * (selectedIndex + 1) - listHeight));
        }
    }
    public static CountChoiceDialog Show(int[] options, int selected) {
        return Mineria.GUI.UIDialog.CreateDialog<CountChoiceDialog>(GameViewHelper.GetRootObject(), "UI/Prefabs/Common/Dialog/DialogUnitChooser", options, selected);
    }
}
public sealed class LordMembersDialog : Mineria.GUI.UIDialog {
    private Mineria.GUI.VirtualizedListView2 listView;
    private Mineria.Data.ObservableList<ItemInfo2> items;
    private SH.Model.LordInfo currentLord;
    public LordMembersDialog() {

    }
    protected void _InitializeDialog(SH.Model.LordInfo lordInfo) {
        this._backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.BlockedAndTapToDismiss;
        this._fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;

        this.DialogObject.GetChild<UILabel>("WindowC", "TitleBg", "LabelTitle").text = Localization.Get("map_Title_1142");
        items = new Mineria.Data.ObservableList<ItemInfo2>();
        listView = this.DialogObject.GetChild<Mineria.GUI.VirtualizedListView2>("ScrollViewS", "ListView");
        // The factory gets OnDeleteCampInvoked, so a row's delete action is routed there with that
        // row's descriptor.
        listView.Factory = new RowItemFactory(OnDeleteCampInvoked);
        // The list is bound while still empty and filled later by the reply, through AddRange.
        listView.Data = items;

        currentLord = lordInfo;

        var widget = listView.GetComponent<UIWidget>();
        widget.transform.localPosition = new Vector3(4, (AppEnvironment.GetManualScreenSize().y - 208) / 2 - 348, 0);

        var body = new AccountRequestBody();
        body.SetPageNumber(0);
        // Asks for page 0 of the buildings in the lord's continent.
        body.Region = currentLord.Continent.Id;
        // The reply handler is set through SetDeferredHandler yet checks SUCCESS itself, so it runs
        // on both outcomes and hides the empty hint either way.
        new BuildingRequest().WithRequest(body).SetDeferredHandler((bo, r) => {
            listView.GetChild("EmptyHint").SetActive(false);
            if (Mineria.Network.BaseResponse.SUCCESS(bo)) {
                // Only buildings with no lordInfo are kept, so the dialog lists camps without a
                // lord.
                List<ItemInfo2> campList = new List<ItemInfo2>();
                if(null != bo.Buildings) {
                    foreach (var camp in bo.Buildings) {
                        if (null == camp.lordInfo) {
                            campList.Add(camp);
                        }
                    }
                }
                // A reply with no matching buildings leaves the list as it was.
                if(campList.Count > 0) {
                    items.AddRange(campList);
                }
            }
        });
    }
    protected override void _DestroyDialog() {
        // The list view and its data are cleared before the base class tears the dialog down.
        ResourceHelper.DestroyAndClear(ref listView);
        ResourceHelper.DestroyAndClear(ref items);
        base._DestroyDialog();
    }
    private void OnDeleteCampInvoked(ListEntryItem desc) {
        // The row data is expected to be an ItemInfo2.
        var c = desc.Data as ItemInfo2;
        // A camp without a lord goes through a confirmation dialog and then a second question. On
        // success the camp is removed for this lord's continent and the confirmation window
        // closes; otherwise the error is shown. A camp that already has a lord only gets a notice.
        if (null == c.lordInfo) {
            ConfirmDialog2.CreateAlternateDialog(Localization.Get("common_CancelConfirm"), Localization.Format("dialog_13252", c.Name, currentLord.NameWithShortCode)).AddConfirmHandler((action, window) => {
                BlockingDialog.CreateQuestion().SetTexts(Localization.Get("dialog_13254"), Localization.Get("dialog_13255")).SetHandler((btn, sr) => {
                    if (sr.success()) {
                        CampManager.INSTANCE.RemoveCamp(c.key, currentLord.Continent);
                        window.CloseDialog();
                    }
                    else {
                        MessageDialog2.ShowErrorIfAny(sr.error(), 0L, true);
                    }
                }).Show();
            });
        }
        else {
            MessageDialog2.ShowMessage(Localization.Get("map_Title_1143"));
        }
    }
    public static LordMembersDialog Show(SH.Model.LordInfo lordInfo) {
        return Mineria.GUI.UIDialog.CreateDialog<LordMembersDialog>(
            GameViewHelper.GetRootObject(),
            "UI/Prefabs/Dialog/DialogNearbyLord",
            lordInfo
        );
    }
}
public sealed class EventStatCache {
    /// <summary>
    /// Snapshot arrays of the two dictionaries' values. Events and Stats build them on first read,
    /// and every change sets them back to null under the same lock.
    /// </summary>
    private TimedEvent[] eventsCache;
    private RecordEntry[] statsCache;
    /// <summary>
    /// Stats loaded from persistent storage under a fixed key. They are kept apart from stats,
    /// which holds the server's copies.
    /// </summary>
    private Dictionary<string, RecordEntry> savedStats;
    /// <summary>
    /// Starts at DateTime.MinValue, so the first ScheduleRefresh always schedules.
    /// </summary>
    private DateTime nextRefreshTime;

    private Dictionary<string, TimedEvent> events = new Dictionary<string, TimedEvent>();
    private Dictionary<string, RecordEntry> stats = new Dictionary<string, RecordEntry>();
    private Mineria.Data.DisposableEvent changedEvent = new Mineria.Data.DisposableEvent();

    public EventStatCache() {

    }

    /// <summary>
    /// Created once when the class is initialised and reached through Instance.
    /// </summary>
    private static EventStatCache instance = new EventStatCache();

    public TimedEvent[] Events {
        get {
            // Double-checked: after the array is built, the outer test skips the lock. A caller's
            // array keeps its contents even after events changes; the next read after a reset
            // builds a new one.
            if(null == eventsCache) {
                lock (events) {
                    if(null == eventsCache) {
                        eventsCache = new TimedEvent[events.Count];
                        events.Values.CopyTo(eventsCache, 0);
                    }
                }
            }
            return eventsCache;
        }
    }

    public RecordEntry[] Stats {
        get {
            if(null == statsCache) {
                lock(stats) {
                    if(null == statsCache) {
                        statsCache = new RecordEntry[stats.Count];
                        stats.Values.CopyTo(statsCache, 0);
                    }
                }
            }
            return statsCache;
        }
    }

    private Dictionary<string, RecordEntry> GetSavedStats() {
        if(null == savedStats) {
            // Loads on first use, and a later entry with the same Label overwrites an earlier one.
            lock(this) {
                if(null == savedStats) {
                    var loaded = new Dictionary<string, RecordEntry>();
                    var g = AppEnvironment.LoadPersistent<RecordEntry[]>("ConquestBreachG");
                    if (g != null) {
                        for (int i = 0; i < g.Length; ++i) {
                            loaded[g[i].Label] = g[i];
                        }
                    }
                    // Volatile.Write publishes the dictionary only once it is fully filled, so a
                    // reader outside the lock sees either null or the complete dictionary.
                    System.Threading.Volatile.Write(ref savedStats, loaded);
                }
            }
        }
        return savedStats;
    }

    private void SaveStats() {
        // Writes only the saved stats whose Label is a current event id, so stats for events that
        // are gone drop out of storage on the next save. savedStats must already be loaded, which
        // AddStat ensures by calling GetSavedStats first.
        var list = new List<RecordEntry>();
        foreach(var stat in savedStats.Values) {
            if(events.ContainsKey(stat.Label)) {
                list.Add(stat);
            }
        }
        AppEnvironment.SavePersistent(list.ToArray(), "ConquestBreachG");
    }

    public RecordEntry FindStat(string aGroupId) {
        RecordEntry result = null;
        // Reads the persisted stats; FindStatByName reads the server stats instead.
        if(GetSavedStats().ContainsKey(aGroupId)) {
            result = GetSavedStats()[aGroupId];
        }
        return result;
    }

    public RecordEntry FindStatByName(string aGroupId) {
        RecordEntry result = null;
        if (stats.ContainsKey(aGroupId)) {
            result = stats[aGroupId];
        }
        return result;
    }

    public TimedEvent FindEvent(string aGroupId) {
        TimedEvent result = null;
        if (events.ContainsKey(aGroupId)) {
            result = events[aGroupId];
        }
        return result;
    }

    public void AddStat(RecordEntry aStats) {
        // Replaces any stat with the same Label and saves to storage at once, before notifying.
        GetSavedStats()[aStats.Label] = aStats;
        SaveStats();
        NotifyChanged();
    }

    public int TotalEventValue() {
        int swipe = 0;
        // Sums ComputeEventValue over every current event key.
        foreach(var key in events.Keys) {
            swipe += ComputeEventValue(key);
        }
        return swipe;
    }

    public int ComputeEventValue(string aKey) {
        int count = 0;
        var info = FindEvent(aKey);
        if(info != null) {
            // Passes the server stat and the saved stat found under the same key, with null for
            // either one that is absent. An unknown event key gives 0.
            count = info.GetRequiredPoints(FindStatByName(aKey), FindStat(aKey));
        }
        return count;
    }

    public void ApplyServerData(BatchResponse response) {
        // A null Entries or Details leaves that dictionary unchanged. A non-null one replaces it
        // completely, skipping null items, and a later duplicate Id or Label wins. Expired events
        // are pruned before listeners are notified.
        if (response.Entries != null) {
            lock (events) {
                events.Clear();
                foreach (var ev in response.Entries) {
                    if (ev != null) {
                        events[ev.Id] = ev;
                    }
                }
                eventsCache = null;
            }
        }
        
        if (response.Details != null) {
            lock (stats) {
                stats.Clear();
                foreach (var st in response.Details) {
                    if (st != null) {
                        stats[st.Label] = st;
                    }
                }
                statsCache = null;
            }
        }

        RemoveExpiredEvents();
        NotifyChanged();
    }
    public void AddEvent(TimedEvent aScore) {
        lock (events) {
            // Inserts the event or replaces the one with the same Id, then prunes and notifies
            // like a full server update.
            events[aScore.Id] = aScore;
            eventsCache = null;
        }
        RemoveExpiredEvents();
        NotifyChanged();
    }

    public void AddStatCache(RecordEntry aStats) {
        lock (stats) {
            // Inserts the stat or replaces the one with the same Label. It is not saved to
            // storage, unlike AddStat.
            stats[aStats.Label] = aStats;
            statsCache = null;
        }
        RemoveExpiredEvents();
        NotifyChanged();
    }

    public void RemoveExpiredEvents() {
        // Expired ids are collected and removed under the events lock, then stats with the same
        // keys are dropped, so an event and its stat leave together. The two locks are taken one
        // after the other, never nested.
        var set = new HashSet<string>();
        lock(events) {
            foreach(var score in events.Values) {
                if(score.IsExpired) {
                    set.Add(score.Id);
                }
            }
            if(set.Count > 0) {
                foreach(var key in set) {
                    events.Remove(key);
                }
                eventsCache = null;
            }
        }
        if(set.Count > 0) {
            lock(stats) {
                foreach(var key in set) {
                    if(stats.ContainsKey(key)) {
                        stats.Remove(key);
                    }
                }
                statsCache = null;
            }
        }
    }

    public void ScheduleRefresh(int aSec) {
        lock (this) {
            // Only one refresh is pending at a time, and a call before nextRefreshTime does
            // nothing. When the timer fires, RequestData runs, and a successful reply goes through
            // ApplyServerData. Nothing here schedules the next refresh.
            if(DateTime.Now > nextRefreshTime) {
                nextRefreshTime = DateTime.Now.AddSeconds(aSec);
                Mineria.Utils.UpdateManager.BeginInvoke(OnRefreshTimer, aSec);
            }
        }
    }

    public void RequestData() {
        new FlaggedPanelRequest().WithRequest(new KeyValueRequest()).SetDeferredHandler(OnDataReceived);
    }

    public void ApplyStatChange(RecordEntry aStats) {
        // Ignored while a blocking scene is up. The inventory dialog opens only when the stat's
        // Amount falls in a tier of the event's rules, that is when FindTierIndexAt returns 0 or
        // more.
        if(!GameViewHelper.IsBlockingScene() && events.ContainsKey(aStats.Label)) {
            var info = events[aStats.Label];
            if(null != info && info.TimeOffsets.Rules.FindTierIndexAt(aStats.Amount) >= 0) {
                InventoryListDialog.Open(info, aStats.Amount);
            }
        }
    }

    public bool HasInvasionBetween(string lprop, string rprop) {
        bool result = false;
        foreach (var info in events.Values) {
            // True when some active kingdom invasion event lists both names in its Members. The
            // first match ends the search.
            if(info.IsActive && info.TimeOffsets.IsKingdom && info.TimeOffsets.IsInvasion) {
                if(info.TimeOffsets.Members != null && Array.IndexOf(info.TimeOffsets.Members, lprop) >= 0 && Array.IndexOf(info.TimeOffsets.Members, rprop) >= 0) {
                    result = true;
                    break;
                }
            }
        }
        return result;
    }

    public bool HasLinkBetween(string en, string other) {
        bool result = false;
        foreach (var info in events.Values) {
            if (info.IsActive && info.TimeOffsets.IsKingdom) {
                // Same scan as HasInvasionBetween for any active kingdom event, but the match is
                // decided by AreInSameTeam.
                if (info.TimeOffsets.Members != null && info.TimeOffsets.AreInSameTeam(en, other)) {
                    result = true;
                    break;
                }
            }
        }
        return result;
    }

    public bool HasRouteBetween(string en, string af) {
        bool result = false;
        foreach (var info in events.Values) {
            if (info.IsActive && info.TimeOffsets.IsKingdom) {
                // Same scan for any active kingdom event, with the match decided by
                // ContainsMemberPair.
                if (info.TimeOffsets.Members != null && info.TimeOffsets.ContainsMemberPair(en, af)) {
                    result = true;
                    break;
                }
            }
        }
        return result;
    }

    public bool HasTempleBetween(string lprop, string rprop) {
        bool result = false;
        foreach (var info in events.Values) {
            // Same as HasInvasionBetween, but for events with an open temple.
            if (info.IsActive && info.TimeOffsets.IsKingdom && info.TimeOffsets.IsTempleOpen) {
                if (info.TimeOffsets.Members != null && Array.IndexOf(info.TimeOffsets.Members, lprop) >= 0 && Array.IndexOf(info.TimeOffsets.Members, rprop) >= 0) {
                    result = true;
                    break;
                }
            }
        }
        return result;
    }

    public bool HasFortressBetween(string lprop, string rprop) {
        bool result = false;
        foreach (var info in events.Values) {
            // Same as HasInvasionBetween, but for events with an open fortress.
            if (info.IsActive && info.TimeOffsets.IsKingdom && info.TimeOffsets.IsFortressOpen) {
                if (info.TimeOffsets.Members != null && Array.IndexOf(info.TimeOffsets.Members, lprop) >= 0 && Array.IndexOf(info.TimeOffsets.Members, rprop) >= 0) {
                    result = true;
                    break;
                }
            }
        }
        return result;
    }

    public bool HasInvasionFor(string rprop) {
        bool result = false;
        foreach (var info in events.Values) {
            // Needs only one name to appear in the Members of an active kingdom invasion event.
            if (info.IsActive && info.TimeOffsets.IsKingdom && info.TimeOffsets.IsInvasion) {
                if (info.TimeOffsets.Members != null && Array.IndexOf(info.TimeOffsets.Members, rprop) >= 0) {
                    result = true;
                    break;
                }
            }
        }
        return result;
    }

    public void RegisterChanged(Action aEvent) {
        changedEvent.Register(aEvent);
    }

    public void UnregisterChanged(Action aEvent) {
        changedEvent.Unregister(aEvent);
    }

    private void NotifyChanged() {
        // Every method that changes the data calls this after releasing its locks, so listeners
        // never run inside a lock this class holds.
        Mineria.Utils.UpdateManager.BeginInvoke(RaiseChanged);
    }

    public static EventStatCache Instance {
        get {
            return instance;
        }
    }

    private void OnRefreshTimer() {
        RequestData();
    }

    private void OnDataReceived(BatchResponse response, ManagedSocket socket) {
        // A failed reply changes nothing and does not retry.
        if (Mineria.Network.BaseResponse.SUCCESS(response)) {
            ApplyServerData(response);
        }
    }

    private void RaiseChanged() {
        changedEvent.Invoke();
    }
}
