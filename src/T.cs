public sealed partial class TroopListControl : Mineria.GUI.UIControl {
    /// <summary>
    /// Edge length in pixels of each card and placeholder; the spacing and the control's height are
    /// derived from it.
    /// </summary>
    private int itemSize;
    /// <summary>
    /// Starts as the army's first troop and changes on a card click or SelectTroopType; stays null
    /// for an army without troops.
    /// </summary>
    private SH.Model.Troop selectedTroop;
    private bool selectionEnabled;
    private System.Collections.Generic.List<TroopCardControl> troopCards;
    private System.Collections.Generic.List<UnityEngine.GameObject> placeholders;
    private UnityEngine.GameObject selectionFrame;
    private TroopItemControl heroItem;
    private Mineria.Data.DisposableEvent changeEvent = new Mineria.Data.DisposableEvent();
    /// <summary>
    /// Builds one card per troop, an optional hero item and enough empty placeholders to fill the
    /// screen width, lays them out in one row, then anchors the whole control along the bottom of
    /// parent.
    /// </summary>
    public TroopListControl(SH.Model.Army army, UnityEngine.GameObject parent, ITileProvider tiles, int size) : base(StringTable.Get(-474640322), parent) {
        UIWidget widget;
        TroopCardControl card;
        UIScrollView scrollView = _gameObject.GetChild<UIScrollView>(StringTable.Get(-474640368));
        selectionFrame = scrollView.gameObject.FindChildByName(StringTable.Get(-474633952));
        itemSize = size;
        // The selection frame is 8 pixels wider and taller than a card.
        selectionFrame.SetWidgetSize(itemSize + 8, itemSize + 8);
        scrollView.gameObject.GetChild(StringTable.Get(-474640153)).SetWidgetSize(itemSize, itemSize);
        troopCards = new System.Collections.Generic.List<TroopCardControl>();
        for (int i = 0; i < army.Troops.Length; i++) {
            // Each card gets its own slot object holding its troop, so its click handler knows
            // which troop was pressed.
            TroopListControl.TroopSlot slot = new TroopListControl.TroopSlot();
            slot.owner = this;
            slot.troop = army.Troops[i];
            card = new TroopCardControl(slot.troop, scrollView.gameObject, tiles);
            card.UIObject.GetComponent<UIDragScrollView>().scrollView = scrollView;
            card.UIObject.GetEventListener().onClick = new UIEventListener.VoidDelegate(slot.OnClick);
            card.SetWidth(itemSize);
            card.SetHeight(itemSize);
            troopCards.Add(card);
            KeyBinding.TriggerBinding(card.UIObject, card.UIObject, new UnityEngine.Vector3(-50f, 82f, 0f), i);
            // Only the first troop becomes the initial selection, matching the frame's starting
            // position set after layout.
            if (selectedTroop == null) {
                selectedTroop = slot.troop;
            }
        }
        widget = null;
        // The hero item is display only: its scale, press-and-hold, drag-scroll and click-sound
        // components are switched off and no click handler is attached.
        if (army.Hero != null) {
            heroItem = new TroopItemControl(UIObject, tiles);
            heroItem.Troop = army.Hero;
            heroItem.ShowBadge = false;
            heroItem.ShowAmount = false;
            ((UnityEngine.Behaviour)heroItem.UIObject.GetComponent<UIButtonScale>()).enabled = false;
            ((UnityEngine.Behaviour)heroItem.UIObject.GetComponent<Mineria.GUI.PressAndHold>()).enabled = false;
            ((UnityEngine.Behaviour)heroItem.UIObject.GetComponent<UIDragScrollView>()).enabled = false;
            ((UnityEngine.Behaviour)heroItem.UIObject.GetComponent<DarkTonic.MasterAudio.ButtonClicker>()).enabled = false;
            // Anchored to this control: left and right edges sit 100 and 240 pixels right of its
            // left edge, bottom and top 0 and 140 pixels above its top edge, giving a 140 by 140
            // box just above the row.
            widget = heroItem.UIObject.GetComponent<UIWidget>();
            ((UIRect)widget).topAnchor.target = UIObject.transform;
            ((UIRect)widget).bottomAnchor.target = UIObject.transform;
            ((UIRect)widget).leftAnchor.target = UIObject.transform;
            ((UIRect)widget).rightAnchor.target = UIObject.transform;
            ((UIRect)widget).leftAnchor.Set(0f, 100f);
            ((UIRect)widget).rightAnchor.Set(0f, 240f);
            ((UIRect)widget).bottomAnchor.Set(1f, 0f);
            ((UIRect)widget).topAnchor.Set(1f, 140f);
            WidgetLayoutHelper.ResetAnchors(widget.gameObject);
        }
        placeholders = new System.Collections.Generic.List<UnityEngine.GameObject>();
        int index;
        UnityEngine.GameObject placeholder;
        SH.GUI.Control.ScrollViewArrow arrow;
        {
            // Slots that fit across the screen width minus 160; at width 1280 and itemSize 100 the
            // spacing is 112 and 1120 / 112 gives 10, so 3 troops get 7 placeholders, and an army
            // that already fills the width gets none.
            int visibleCount = (int)System.Math.Floor((double)(((AppEnvironment.GetManualScreenSize().x - 160f) / GetItemSpacing())));
            index = army.Troops.Length;
            for (; index < visibleCount; index++) {
                placeholder = ResourceHelper.AddResourceChild(StringTable.Get(-474640139), scrollView.gameObject);
                placeholder.SetWidgetSize(itemSize, itemSize);
                placeholders.Add(placeholder);
            }
        }
        LayoutItems();
        // Position (20, 120) is slot 0 in LayoutItems, so the frame starts over the first card.
        selectionFrame.transform.localPosition = new UnityEngine.Vector3(20f, 120f, 0f);
        scrollView.ResetPosition();
        // The scroll arrow is set up only when placeholders exist, that is when the troops do not
        // already fill the visible width.
        if (placeholders.Count > 0) {
            arrow = _gameObject.GetChild<SH.GUI.Control.ScrollViewArrow>(StringTable.Get(-474640215));
            arrow.Threshold = -0.1f;
            arrow.UpdateArrowState();
        }
        // Spans the full parent width, with its bottom 8 pixels and its top itemSize + 36 pixels
        // above the parent's bottom; itemSize 100 gives a 128-pixel strip.
        widget = UIObject.GetComponent<UIWidget>();
        ((UIRect)widget).topAnchor.target = parent.transform;
        ((UIRect)widget).bottomAnchor.target = parent.transform;
        ((UIRect)widget).leftAnchor.target = parent.transform;
        ((UIRect)widget).rightAnchor.target = parent.transform;
        ((UIRect)widget).leftAnchor.Set(0f, 0f);
        ((UIRect)widget).rightAnchor.Set(1f, 0f);
        ((UIRect)widget).bottomAnchor.Set(0f, 8f);
        ((UIRect)widget).topAnchor.Set(0f, (float)(itemSize + 36));
        WidgetLayoutHelper.ResetAnchors(widget.gameObject);
    }
    /// <summary>
    /// Card size plus a 12-pixel gap; 100 gives a stride of 112.
    /// </summary>
    private int GetItemSpacing() {
        return itemSize + 12;
    }
    public SH.Model.Troop GetSelectedTroop() {
        return selectedTroop;
    }
    public void AddChangeHandler(System.EventHandler handler) {
        changeEvent.Register(handler);
    }
    public void RemoveChangeHandler(System.EventHandler handler) {
        changeEvent.Unregister(handler);
    }
    public bool IsSelectionEnabled() {
        return selectionEnabled;
    }
    /// <summary>
    /// Acts only when the value changes, then passes the new value to SetDisabled on every non-null
    /// card.
    /// </summary>
    public void SetSelectionEnabled(bool enabled) {
        if (selectionEnabled != enabled) {
            selectionEnabled = enabled;
            for (int i = 0; i < troopCards.Count; i++) {
                if (troopCards[i] != null) {
                    troopCards[i].SetDisabled(selectionEnabled);
                }
            }
        }
    }
    /// <summary>
    /// Scans every card without stopping, so when several troops share the type the last match
    /// wins; no match leaves selection and frame unchanged, and change handlers are not invoked
    /// either way.
    /// </summary>
    public void SelectTroopType(int type) {
        for (int i = 0; i < troopCards.Count; i++) {
            if (troopCards[i].GetTroop().Type == type) {
                selectedTroop = troopCards[i].GetTroop();
                TweenPosition.Begin(selectionFrame, 0.15f, troopCards[i].UIObject.transform.localPosition);
            }
        }
    }
    /// <summary>
    /// Places cards, then placeholders, left to right at x = 20 + slot × spacing, y = 120; with
    /// spacing 112 the third card lands at x 244 and the first placeholder after 3 cards at x 356.
    /// </summary>
    private void LayoutItems() {
        for (int i = 0; i < troopCards.Count; i++) {
            troopCards[i].UIObject.transform.localPosition = new UnityEngine.Vector3((float)(20 + (i * GetItemSpacing())), 120f, 0f);
        }
        for (int i = 0; i < placeholders.Count; i++) {
            placeholders[i].transform.localPosition = new UnityEngine.Vector3((float)(20 + ((i + troopCards.Count) * GetItemSpacing())), 120f, 0f);
        }
        _gameObject.GetChild<UIScrollView>(StringTable.Get(-474640368)).ResetPosition();
    }
    /// <summary>
    /// Cards are disposed and placeholder objects destroyed before the hero item and the change
    /// event are released, and the base cleanup runs last.
    /// </summary>
    protected override void _DisposeInternal() {
        if (troopCards != null) {
            for (int i = 0; i < troopCards.Count; i++) {
                troopCards[i].Dispose();
            }
            troopCards.Clear();
        }
        if (placeholders != null) {
            for (int i = 0; i < placeholders.Count; i++) {
                UnityEngine.Object.Destroy(placeholders[i]);
            }
            placeholders.Clear();
        }
        ResourceHelper.DestroyAndClear(ref heroItem);
        changeEvent.Dispose();
        base._DisposeInternal();
    }
    private sealed partial class TroopSlot {
        internal SH.Model.Troop troop;
        internal TroopListControl owner;
        public TroopSlot() {
        }
        /// <summary>
        /// The pressed card's troop becomes the selection: the frame slides to the card and the
        /// change handlers run.
        /// </summary>
        internal void OnClick(UnityEngine.GameObject card) {
            owner.selectedTroop = troop;
            TweenPosition.Begin(owner.selectionFrame, 0.15f, card.transform.localPosition);
            owner.changeEvent.Invoke(owner, System.EventArgs.Empty);
        }
    }
}
/// <summary>
/// Shows a titled, vertically stacked list of players inside a widget and hands a picked row to a
/// ReportListPanel.
/// </summary>
public sealed class ItemListPanel : Mineria.Data.DisposableObject {
    private System.Collections.Generic.List<LordListItem3> items;
    private string placeholderText;
    private ReportListPanel reportPanel;
    private UIWidget container;
    public ItemListPanel(UIWidget widget, string title, string placeholder, ReportListPanel panel) {
        items = new System.Collections.Generic.List<LordListItem3>();
        placeholderText = placeholder;
        container = widget;
        reportPanel = panel;
        // The title label is filled only here; SetItems rebuilds just the rows.
        widget.GetChild<UILabel>(StringTable.Get(-474633488), StringTable.Get(-474642339)).text = title;
    }
    public UIWidget GetContainer() {
        return container;
    }
    /// <summary>
    /// Rebuilds the rows from scratch, stacking them downward while the container grows: with
    /// 40-pixel rows, row 0 is centred at y -20, row 1 at y -60, and the container ends 20 + 2 × 40
    /// = 100 pixels tall. A null or empty array hides the container instead.
    /// </summary>
    public void SetItems(Player[] players) {
        ClearItems();
        // This child is hidden on every call, whether or not players are given.
        container.GetChild(StringTable.Get(-474624496)).SetActive(false);
        if (players != null && players.Length > 0) {
            container.gameObject.SetActive(true);
            container.height = 20;
            for (int i = 0; i < players.Length; i++) {
                // The placeholder text is written into each Player passed in, so the caller's
                // objects carry the change.
                players[i].placeholderLabel = placeholderText;
                LordListItem3 item = new LordListItem3(container.gameObject, new ValueCallback<LordListItem3>(this.OnItemSelected));
                item.Index = i;
                item.Total = players.Length;
                item.Data = players[i];
                item.Item.width = container.width - 70;
                item.Item.transform.localPosition = new UnityEngine.Vector3(-5f, (((item.Item.height * i) + (item.Item.height / 2f)) * -1f), 0f);
                items.Add(item);
                container.height += item.Item.height;
            }
            WidgetLayoutHelper.ResetAnchors(container.gameObject);
        } else {
            container.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Clears IsSelected on the player of every row except the one that is the given object,
    /// compared by reference; nothing happens while the container is inactive.
    /// </summary>
    public void DeselectOthers(object selected) {
        if (container.gameObject.activeSelf) {
            for (int i = 0; i < items.Count; i++) {
                if ((object)items[i] != selected) {
                    (items[i].Data as Player).IsSelected = false;
                }
            }
        }
    }
    protected override void _DisposeInternal() {
        ClearItems();
    }
    private void OnItemSelected(LordListItem3 item) {
        reportPanel.SetData(item);
    }
    /// <summary>
    /// DestroyAndClear works on a local copy, so the list itself is emptied afterwards by Clear.
    /// </summary>
    private void ClearItems() {
        for (int i = 0; i < items.Count; i++) {
            LordListItem3 item = items[i];
            ResourceHelper.DestroyAndClear(ref item);
        }
        items.Clear();
    }
}
public sealed partial class NameInputDialog : Mineria.GUI.UIDialog {
    private UIInput nameInput;
    private UIInput descriptionInput;
    private UILabel counterLabel;
    private UnityEngine.GameObject descriptionArea;
    private Guild guild;
    public NameInputDialog() : base() {
    }
    /// <summary>
    /// Reached through CreateDialog with the guild passed to Show; keeps that guild for Submit,
    /// fills the description counter and wires the editing and button handlers.
    /// </summary>
    protected void _InitializeDialog(Guild target) {
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.Blocked;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
        MessageDialog3.AdjustBottomAnchor(DialogObject);
        guild = target;
        counterLabel = DialogObject.GetChild<UILabel>(StringTable.Get(-474655066));
        nameInput = DialogObject.GetChild<UIInput>(StringTable.Get(-474655043));
        descriptionArea = DialogObject.GetChild(StringTable.Get(-474624448));
        descriptionInput = descriptionArea.GetChild<UIInput>(StringTable.Get(-474655102));
        // Shows the current description length against the input's character limit; UpdateCounter
        // refreshes it on every change.
        counterLabel.text = string.Format(StringTable.Get(-474635017), descriptionInput.value.Length, descriptionInput.characterLimit);
        descriptionArea.GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnDescriptionAreaClicked);
        ((UnityEngine.MonoBehaviour)descriptionInput).GetEventListener().onSelect = new UIEventListener.BoolDelegate(this.OnDescriptionSelected);
        descriptionInput.onChange.Add(new EventDelegate(new EventDelegate.Callback(this.UpdateCounter)));
        DialogObject.GetEventListener(StringTable.Get(-474655074)).onClick = new UIEventListener.VoidDelegate(this.OnCloseClicked);
        DialogObject.GetEventListener(StringTable.Get(-474654870)).onClick = new UIEventListener.VoidDelegate(this.OnCancelClicked);
        DialogObject.GetEventListener(StringTable.Get(-474654873)).onClick = new UIEventListener.VoidDelegate(this.OnSubmitClicked);
    }
    /// <summary>
    /// Close and Cancel both land here; a non-empty description asks for confirmation first, an
    /// empty one closes at once, and the name field is not checked.
    /// </summary>
    private void TryClose() {
        if (!string.IsNullOrEmpty(descriptionInput.value)) {
            ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.Get(-474630924)), Localization.Get(StringTable.Get(-474654862))).AddSelectionHandler(new ConfirmDialog2.DialogCallback(this.OnDiscardConfirmed));
        } else {
            CloseDialog();
        }
    }
    /// <summary>
    /// The name is checked before the description, so only the first missing field gets a notice. A
    /// blocking dialog stays up until the server answers; the guild id, name and description travel
    /// in the request's Build, Token and Locale fields.
    /// </summary>
    private void Submit() {
        if (!string.IsNullOrEmpty(nameInput.value)) {
            if (!string.IsNullOrEmpty(descriptionInput.value)) {
                NameInputDialog.SubmitContext submit = new NameInputDialog.SubmitContext();
                submit.owner = this;
                submit.context = BlockingDialog.CreateBlockingDialog();
                new GuildProfileUpdateCall().WithRequest(new ProfileUpdateRequest() {Build = guild.Id, Token = nameInput.value, Locale = descriptionInput.value}).SetDeferredHandler(new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback(submit.OnResponse));
            } else {
                MessageDialog2.ShowNotice(Localization.Get(StringTable.Get(-474654887)));
            }
        } else {
            MessageDialog2.ShowNotice(Localization.Get(StringTable.Get(-474654939)));
        }
    }
    public static NameInputDialog Show(Guild target) {
        return Mineria.GUI.UIDialog.CreateDialog<NameInputDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474654973), target);
    }
    /// <summary>
    /// The description input stays disabled until its area is clicked; it is enabled and selected
    /// here and disabled again once it loses selection.
    /// </summary>
    private void OnDescriptionAreaClicked(UnityEngine.GameObject sender) {
        ((UnityEngine.Behaviour)descriptionInput).enabled = true;
        descriptionInput.isSelected = true;
    }
    private void OnDescriptionSelected(UnityEngine.GameObject sender, bool selected) {
        if (!selected) {
            ((UnityEngine.Behaviour)descriptionInput).enabled = false;
        }
        // Idle handling is suspended while the description is selected and resumed when it is
        // deselected.
        SH.Controller.ApplicationEvent.SetIdleSuspended(selected);
    }
    private void UpdateCounter() {
        counterLabel.text = string.Format(StringTable.Get(-474635017), descriptionInput.value.Length, descriptionInput.characterLimit);
    }
    private void OnCloseClicked(UnityEngine.GameObject sender) {
        TryClose();
    }
    private void OnCancelClicked(UnityEngine.GameObject sender) {
        TryClose();
    }
    private void OnSubmitClicked(UnityEngine.GameObject sender) {
        Submit();
    }
    private void OnDiscardConfirmed(int result) {
        // Only result 0 closes the dialog; any other result keeps it open with its text.
        if (result == 0) {
            CloseDialog();
        }
    }
    private sealed partial class SubmitContext {
        internal BlockingDialog context;
        internal NameInputDialog owner;
        public SubmitContext() {
        }
        /// <summary>
        /// The blocking dialog closes on every response, but this dialog closes only on success, so
        /// a failed update leaves the entries in place for another try.
        /// </summary>
        internal void OnResponse(PlayerSyncResponse response, ManagedSocket socket) {
            context.CloseDialog();
            if (Mineria.Network.BaseResponse.SUCCESS(response)) {
                owner.CloseDialog();
            }
        }
    }
}
public sealed partial class SelectionListDialog : AnchoredPopupDialog {
    public SelectionListDialog() : base() {
    }
    /// <summary>
    /// Light-dismiss popup with one button per bookmark, capped at the first 5, laid out against
    /// area.
    /// </summary>
    protected void _InitializeDialog(UnityEngine.Rect area, System.Collections.Generic.List<MapBookmark> bookmarks) {
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
        this.SetMessage(Localization.Get(StringTable.Get(-474624730)));
        System.Collections.Generic.List<AnchoredPopupDialog.ButtonSpec> buttons = new System.Collections.Generic.List<AnchoredPopupDialog.ButtonSpec>();
        for (int i = 0; i < System.Math.Min(5, bookmarks.Count); i++) {
            // A fresh context per button captures its own bookmark, so each button acts on the
            // right entry.
            SelectionListDialog.ItemCallbackContext callback = new SelectionListDialog.ItemCallbackContext();
            callback.item = bookmarks[i];
            buttons.Add(new AnchoredPopupDialog.ButtonSpec() {ObjectPath = StringTable.Get(-474659152), OnPressed = new System.Action(callback.OnPressed), OnFound = new ValueCallback<UnityEngine.GameObject>(callback.OnFound)});
        }
        this.LayoutPopup(area, AnchoredPopupDialog.CreateButtons(DialogObject, buttons.ToArray()), 16f, 12f, 20f, 6f, AnchoredPopupDialog.ArrowSide.Auto);
    }
    public static SelectionListDialog Show(UnityEngine.Rect area, System.Collections.Generic.List<MapBookmark> bookmarks) {
        return Mineria.GUI.UIDialog.CreateDialog<SelectionListDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474624522), area, bookmarks);
    }
    private sealed partial class ItemCallbackContext {
        internal MapBookmark item;
        public ItemCallbackContext() {
        }
        internal void OnPressed() {
            // Toggles the map tile at the bookmark's position on the continent found from its
            // code.
            SH.Scene.MainScene.ToggleTileAt(WorldMap.Current.FindContinent(item.ContinentCode), new UnityEngine.Vector2(item.PosX, item.PosY));
        }
        internal void OnFound(UnityEngine.GameObject button) {
            // Labels the button with the bookmark's description once its object has been found.
            button.GetComponentInChildren<UILabel>().text = item.Description;
        }
    }
}
