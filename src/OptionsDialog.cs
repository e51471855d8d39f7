/*
 * Shows a horizontal row of item slots to pick from inside a scroll view. The row is placed beside
 * an anchor rectangle or near the bottom of the screen. ShowDialog chooses a prefab by mode and
 * passes rewards, layer and anchor to CreateDialog, and ShowForItems builds those rewards from
 * merged shop and usable items for code 17. Each slot's OptionBinding sends the clicked item to
 * the listeners and closes the dialog. While registered with the update manager, the dialog
 * refreshes the Drop label text each update; _DestroyDialog unregisters it and frees the slots.
 */
using System;
using System.Collections.Generic;
using SH.Model;
using UnityEngine;

public sealed partial class OptionsDialog : Mineria.GUI.UIDialog, IUpdatable {
    /// <summary>
    /// Only Small, Medium and Large pick a prefab.
    /// </summary>
    public enum DialogMode {
        Small,
        Medium,
        Large,
        Default,
        None,
        Normal,
        ItemSpeedup,
        SpeedUpItems,
        PvPArena,
        SingleSelect,
        Use,
        UseItem
    }
    private ItemReward[] _rewards;
    private InventorySlot[] _slots;
    private Mineria.Data.DisposableEvent _itemSelected = new Mineria.Data.DisposableEvent();

    public OptionsDialog() {
    }

    public void AddItemListener(ValueCallback<Item> listener) {
        _itemSelected.Register(listener);
    }

    public void RemoveItemListener(ValueCallback<Item> listener) {
        _itemSelected.Unregister(listener);
    }

    /// <summary>
    /// _slots[i] is built from _rewards[i], so one index serves both. The label is found by the
    /// same two child names it was given when created.
    /// </summary>
    public void OnUpdate() {
        if (!IsDisposed) {
            for (int i = 0; i < _rewards.Length; i++) {
                if (_rewards[i].Drop != null) {
                    MineriaExtensions.GetChild<UILabel>(_slots[i].UIObject, new object[] { StringTable.igx(-474622543), StringTable.igx(-474624785) }).text = _rewards[i].Drop(_slots[i].SlotItem());
                }
            }
        }
    }

    protected void _InitializeDialog(ItemReward[] rewards, int layer, Rect anchor) {
        _rewards = rewards;
        _animation = AnimationType.None;
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;
        // A negative layer keeps the base dialog's light-dismiss layer.
        if (layer >= 0) {
            _lightDismissLayer = layer;
        }

        UIScrollView scrollView = MineriaExtensions.GetChild<UIScrollView>(DialogObject, StringTable.igx(-474624463));
        UIPanel panel = scrollView.GetComponent<UIPanel>();
        // Slots are 200 apart. If they overflow the panel, the first x is the panel's left edge
        // plus 120. If they fit, the row is centred on 0: three rewards start at -200 and land at
        // -200, 0 and 200.
        float x = panel.width / -2f + 100f + 20f;
        if (rewards.Length * 200f < panel.width) {
            x = (rewards.Length - 1) * -100f;
        }

        // Any reward with a Drop label raises the row from -112 to -96, since that label sits 110
        // below its slot.
        int y = -112;
        for (int i = 0; i < _rewards.Length; i++) {
            if (_rewards[i].Drop != null) {
                y = -96;
                break;
            }
        }

        _slots = new InventorySlot[_rewards.Length];
        for (int i = 0; i < _rewards.Length; i++) {
            OptionBinding binding = new OptionBinding();
            binding.dialog = this;
            binding.view = new InventorySlot(scrollView.gameObject, 0, 0);
            // With slot dragging off and UIDragScrollView forwarding drags, a swipe scrolls the
            // row instead of moving an item.
            binding.view.GetDraggable().enabled = false;
            binding.view.SlotItem(_rewards[i].Item);
            binding.view.UIObject.AddComponent<UIDragScrollView>().scrollView = scrollView;
            binding.view.UIObject.transform.localPosition = new Vector3(x, (float)y, 0f);
            binding.view.AddClickListener(new EventHandler(binding.OnClick));
            if (_rewards[i].Drop != null) {
                GameObject dropLabel = ResourceHelper.AddResourceChild(StringTable.igx(-474658142), binding.view.UIObject);
                // This name is the first child name OnUpdate looks up.
                dropLabel.name = StringTable.igx(-474622543);
                dropLabel.transform.localPosition = new Vector3(0f, -110f, 0f);
                MineriaExtensions.GetChild<UILabel>(dropLabel, StringTable.igx(-474624785)).text = _rewards[i].Drop(binding.view.SlotItem());
            }
            x += 200f;
            _slots[i] = binding.view;
        }

        UIWidget content = MineriaExtensions.GetChild<UIWidget>(scrollView, new object[] { StringTable.igx(-474648953) });
        if (content != null) {
            // Content spans at least the panel and is wide enough for every slot at 200 each; its
            // origin moves to the panel's lower-left corner.
            content.height = (int)panel.height;
            content.width = (int)Math.Max(panel.width, rewards.Length * 200f);
            content.transform.localPosition = new Vector3(panel.width / -2f, panel.height / -2f, 0f);
        }

        // A zero-width anchor means no anchor: the dialog is centred horizontally, with its centre
        // 480 above the screen's bottom edge.
        if (anchor.width == 0f) {
            DialogObject.transform.localPosition = new Vector3(0f, AppEnvironment.GetManualScreenSize().y / -2f + 480f, DialogObject.transform.localPosition.z);
        } else {
            Vector2 screen = AppEnvironment.GetManualScreenSize();
            UIWidget frame = MineriaExtensions.GetChild<UIWidget>(DialogObject, StringTable.igx(-474631528));
            // Subtracting half the screen turns anchor coordinates into local ones. The frame goes
            // 10 to the right of the anchor if it fits, else 10 to its left, else centred below
            // it. On either side, the frame's top sits 66 above the anchor's top.
            if (anchor.xMax + frame.width <= screen.x) {
                DialogObject.transform.localPosition = new Vector3(anchor.xMax + frame.width / 2 - screen.x / 2f + 10f, anchor.yMax - frame.height / 2 - screen.y / 2f + 66f, DialogObject.transform.localPosition.z);
            } else if (anchor.xMin - frame.width >= 0f) {
                DialogObject.transform.localPosition = new Vector3(anchor.xMin - frame.width / 2 - screen.x / 2f - 10f, anchor.yMax - frame.height / 2 - screen.y / 2f + 66f, DialogObject.transform.localPosition.z);
            } else {
                DialogObject.transform.localPosition = new Vector3(anchor.center.x - screen.x / 2f, anchor.yMin - frame.height / 2 - screen.y / 2f, DialogObject.transform.localPosition.z);
            }
        }

        // _DestroyDialog undoes this, and OnUpdate also checks IsDisposed.
        Mineria.Utils.UpdateManager.RegisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
    }

    protected override void _DestroyDialog() {
        Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
        // Every slot is destroyed and its entry cleared before the base dialog tears down.
        for (int i = 0; i < _slots.Length; i++) {
            ResourceHelper.DestroyAndClear(ref _slots[i]);
        }
        base._DestroyDialog();
    }

    public static OptionsDialog ShowForItems(DialogMode mode, int layer, Rect anchor) {
        List<Item> items = Item.MergItems(ItemCatalog.Current.GetShopItemsAsItems(17), Player.Current.GetUsableItems(17));
        ItemReward[] rewards = new ItemReward[items.Count];
        for (int i = 0; i < rewards.Length; i++) {
            // One reward per merged item, with no Drop text.
            rewards[i] = new ItemReward { Item = items[i] };
        }
        return ShowDialog(mode, rewards, layer, anchor);
    }

    public static OptionsDialog ShowDialog(DialogMode mode, ItemReward[] rewards, int layer, Rect anchor) {
        string prefab = null;
        switch (mode) {
        case DialogMode.Small:
            prefab = StringTable.igx(-474658163);
            break;
        case DialogMode.Medium:
            prefab = StringTable.igx(-474657937);
            break;
        case DialogMode.Large:
            prefab = StringTable.igx(-474657970);
            break;
        }
        return CreateDialog<OptionsDialog>(GameViewHelper.GetRootObject(), prefab, rewards, layer, anchor);
    }

    private sealed partial class OptionBinding {
        internal InventorySlot view;
        internal OptionsDialog dialog;

        /// <summary>
        /// Hands the chosen slot's item to the listeners and closes the choice.
        /// </summary>
        internal void OnClick(object sender, EventArgs e) {
            // Listeners receive the item before the dialog closes.
            dialog._itemSelected.Invoke(view.SlotItem());
            dialog.CloseDialog();
        }
    }
}
