/*
 * Shows a dialog that slides in from the left with three gem slots. Clicking a slot that holds an
 * item toggles it and opens or closes an ItemSlotDialog popup for it. Slots and popups are kept in
 * two parallel arrays of length 3, indexed alike, and open popups are stacked in columns beside
 * the screen edge. The dialog subscribes to the player's property changes for "Gems".
 * _DestroyDialog removes every click, drag and property handler it added and destroys slots and
 * popups.
 */
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using SH.GUI.Control;
using UnityEngine;

#region SlotPanelDialog

public sealed class SlotPanelDialog : UIDialog
{
    #region Variables
    Player _manager;
    /// <summary>
    /// _gemMenuLists[i] is the slot at index i, and _draggableItems[i] is its popup, or null while
    /// closed.
    /// </summary>
    ItemSlot[] _gemMenuLists;
    ItemSlotDialog[] _draggableItems;
    #endregion

    #region Constructors
    public SlotPanelDialog()
    {
    }
    #endregion

    #region Overridable Methods
    protected void _InitializeDialog(Player manager)
    {
        // manager must be non-null: it is subscribed to here and later passed to every popup.
        _manager = manager;
        _manager.PropertyChanged += OnDependentPropertiesChanged;
        // A light-dismiss background is used, and the same _lightDismissLayer becomes the parent
        // for the popups.
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;
        _draggableItems = new ItemSlotDialog[3];
        _gemMenuLists = new ItemSlot[3];
        _gemMenuLists[0] = new ItemSlot(DialogObject.GetChild("Gem Menu List 1"));
        _gemMenuLists[0].SetIndex(0);
        _gemMenuLists[0].AddClickHandler(new System.EventHandler(OnGemMenuListClicked));
        _gemMenuLists[0].AddDragDropHandler(new DraggableItem.DropHandler(OnDraggableItemDraggedAndDropped));
        _gemMenuLists[1] = new ItemSlot(DialogObject.GetChild("Gem Menu List 2"));
        _gemMenuLists[1].SetIndex(1);
        _gemMenuLists[1].AddClickHandler(new System.EventHandler(OnGemMenuListClicked));
        _gemMenuLists[1].AddDragDropHandler(new DraggableItem.DropHandler(OnDraggableItemDraggedAndDropped));
        _gemMenuLists[2] = new ItemSlot(DialogObject.GetChild("Gem Menu List 3"));
        _gemMenuLists[2].SetIndex(2);
        _gemMenuLists[2].AddClickHandler(new System.EventHandler(OnGemMenuListClicked));
        _gemMenuLists[2].AddDragDropHandler(new DraggableItem.DropHandler(OnDraggableItemDraggedAndDropped));
        OnDependentPropertiesChanged();

        Vector2 resolution = AppEnvironment.GetManualScreenSize();
        // Starts 600 units left of the final spot, then TweenPosition moves it in over 0.2
        // seconds. On a 1280 by 720 manual screen size it starts at (-1240, -360) and ends at
        // (-640, -360).
        this.DialogObject.transform.localPosition = new Vector3(resolution.x / -2 - 600, resolution.y / -2, this.DialogObject.transform.localPosition.z);
        this.DialogObject.GetChild("Button Close").GetEventListener().onClick = OnClosedButtonClick;
        TweenPosition.Begin(this.DialogObject, 0.2f, new Vector3(resolution.x / -2, resolution.y / -2, this.DialogObject.transform.localPosition.z));
    }
    private void OnDependentPropertiesChanged(object sender, PropertyChangedEventArgs args)
    {
        PropertyNameCollection propertyNames = new PropertyNameCollection(args);
        // Only a "Gems" change leads to the parameterless overload. Other property names are
        // ignored.
        if (propertyNames.Contains("Gems"))
        {
            OnDependentPropertiesChanged();
        }
    }
    private void OnDependentPropertiesChanged()
    {
    }
    private bool OnDraggableItemDraggedAndDropped(DraggableItem item, DraggableItem target)
    {
        return false;
    }
    /// <summary>
    /// Does nothing when no popup is open at that index. Otherwise it hides the slot, detaches the
    /// drop handler, closes the popup, and then destroys and clears its array entry.
    /// </summary>
    private void CloseGemMenuList(int index)
    {
        if (_draggableItems[index] != null)
        {
            _gemMenuLists[index].SetVisible(false);
            _draggableItems[index].RemoveDragHandler(new DraggableItem.DropHandler(OnDraggableItemDraggedAndDropped));
            _draggableItems[index].CloseDialog();
            ResourceHelper.DestroyAndClear(ref _draggableItems[index]);
        }
    }
    private void OnGemMenuListClicked(object sender, System.EventArgs args)
    {
        // Clicks on a slot without an item are ignored.
        ItemSlot button = sender as ItemSlot;
        if (button.GetItem() != null)
        {
            // Visibility is set from the current border state, and the border state is then read
            // again to choose between opening and closing.
            button.SetVisible(!button.IsBorderActive());
            for (int i = 0; i < _gemMenuLists.Length; i++)
            {
                // The slot's index is found by reference identity. A popup is created only if none
                // is open there, so repeated clicks never stack two popups on one slot.
                if ((object)button == (object)_gemMenuLists[i])
                {
                    if (button.IsBorderActive() && _draggableItems[i] == null)
                    {
                        _draggableItems[i] = ItemSlotDialog.Create(_manager, button.GetItem(), i, this._lightDismissLayer);
                        _draggableItems[i].AddDragHandler(new DraggableItem.DropHandler(OnDraggableItemDraggedAndDropped));
                    }
                    else if (!button.IsBorderActive())
                    {
                        CloseGemMenuList(i);
                    }
                    break;
                }
            }
            RepositionDraggableItems();
        }
    }
    /// <summary>
    /// Popups are placed in index order, starting just below the "Scroll List Tab Pane" sprite's
    /// height. When the remaining screen height is less than the next popup's height, a new column
    /// starts 60 units plus one popup width to the right, at y = 0. For example, with a screen 720
    /// high, a pane 200 high and popups 300 high, the first popup is centred at y = -10. The second
    /// no longer fits, because only 220 is left, and moves to the next column, centred at y = -210.
    /// </summary>
    private void RepositionDraggableItems()
    {
        Vector2 resolution = AppEnvironment.GetManualScreenSize();
        float x = -20 + resolution.x / -2;
        float y = DialogObject.GetChild<UISprite>("Scroll List Tab Pane").height;
        for (int i = 0; i < _draggableItems.Length; i++)
        {
            if (_draggableItems[i] != null)
            {
                Vector2 size = _draggableItems[i].GetSlotSize();
                if (resolution.y - y < size.y)
                {
                    x += size.x + 60;
                    y = 0;
                }
                _draggableItems[i].DialogObject.transform.localPosition = new Vector3(x + size.x / 2, y + size.y / 2 - resolution.y / 2, _draggableItems[i].DialogObject.transform.localPosition.z);
                y += size.y;
            }
        }
    }
    protected override void _DestroyDialog()
    {
        // The loop length comes from _gemMenuLists but also indexes _draggableItems, so both
        // arrays must keep the same length.
        for (int i = 0; i < _gemMenuLists.Length; i++)
        {
            if (_gemMenuLists[i] != null)
            {
                _gemMenuLists[i].RemoveClickHandler(new System.EventHandler(OnGemMenuListClicked));
                _gemMenuLists[i].RemoveDragDropHandler(new DraggableItem.DropHandler(OnDraggableItemDraggedAndDropped));
                ResourceHelper.DestroyAndClear(ref _gemMenuLists[i]);
            }
            if (_draggableItems[i] != null)
            {
                _draggableItems[i].RemoveDragHandler(new DraggableItem.DropHandler(OnDraggableItemDraggedAndDropped));
                ResourceHelper.DestroyAndClear(ref _draggableItems[i]);
            }
        }
        // The subscription from _InitializeDialog is removed before the base class tears the
        // dialog down.
        if (_manager != null)
        {
            _manager.PropertyChanged -= OnDependentPropertiesChanged;
        }
        base._DestroyDialog();
    }
    #endregion

    #region Methods
    public static SlotPanelDialog OpenDialog(Player manager)
    {
        // The dialog is created under the game's root object, with a StringTable key and the
        // player as creation arguments.
        return UIDialog.CreateDialog<SlotPanelDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474656356), manager);
    }
    #endregion

    #region Overridable Events
    private void OnClosedButtonClick(GameObject gameObject)
    {
        CloseDialog();
    }
    #endregion
}

#endregion
