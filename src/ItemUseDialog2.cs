/*
 * Popup with one use button for an item, with an ItemInfoDialog opened beside it after layout.
 * ItemUseContext carries the item, the owner and the laid-out bounds into the button callbacks and
 * into the deferred AfterLayout. Pressing the button passes the item to every handler registered
 * on _onUse, then closes the popup. Closing also closes the info dialog.
 */
using System;
using Mineria;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
using UnityEngine;
public sealed partial class ItemUseDialog2 : AnchoredPopupDialog
{
    private bool _canUse;
    private Item _item;
    private ItemInfoDialog _infoDialog;
    /// <summary>
    /// Handlers added with RegisterUseHandler receive the item when it is used.
    /// </summary>
    private DisposableEvent _onUse = new DisposableEvent();
    public ItemUseDialog2()
    {
    }
    public void RegisterUseHandler(ValueCallback<Item> handler)
    {
        this._onUse.Register(handler);
    }
    public void UnregisterUseHandler(ValueCallback<Item> handler)
    {
        this._onUse.Unregister(handler);
    }
    protected void _InitializeDialog(Rect bounds, Item item)
    {
        ItemUseContext context = new ItemUseContext();
        context.TargetItem = item;
        context.Owner = this;
        this._backgroundMode = BackgroundMode.LightDismiss;
        this._fullScreenEffect = FullScreenEffect.Disabled;
        this._animation = AnimationType.Expand;
        this._item = context.TargetItem;
        // Set true here and not changed elsewhere in this class, so _UseItem acts on every press.
        this._canUse = true;
        ButtonSpec button = new ButtonSpec();
        // An item with no amount left gets a different button object path.
        button.ObjectPath = this._item.Amount == 0 ? StringTable.Get(-474657840) : StringTable.Get(-474657865);
        button.OnPressed = new Action(context.OnButtonPressed);
        button.OnFound = new ValueCallback<GameObject>(context.OnButtonFound);
        UIWidget[] widgets = AnchoredPopupDialog.CreateButtons(DialogObject, new ButtonSpec[] { button });
        this.SetMessage(Localization.Get(StringTable.Get(-474657898)));
        // Bounds is stored before AfterLayout is queued, because AfterLayout reads it.
        context.Bounds = this.LayoutPopup(bounds, widgets, 16f, 12f, 20f, 6f, ArrowSide.Auto);
        UpdateManager.BeginInvoke(new Action(context.AfterLayout));
    }
    private void _UseItem()
    {
        if (this._canUse)
        {
            // Handlers run before the popup closes.
            this._onUse.Invoke(this._item);
            CloseDialog();
        }
    }
    protected override void _DestroyDialog()
    {
        if (this._infoDialog != null)
        {
            this._infoDialog.CloseDialog();
            this._infoDialog = null;
        }
        base._DestroyDialog();
    }
    public static ItemUseDialog2 Show(Rect bounds, Item item)
    {
        return UIDialog.CreateDialog<ItemUseDialog2>(GameViewHelper.GetRootObject(), StringTable.Get(-474624522), bounds, item);
    }
    private sealed partial class ItemUseContext
    {
        internal Rect Bounds;
        internal Item TargetItem;
        internal ItemUseDialog2 Owner;

        internal void OnButtonPressed()
        {
            Owner._UseItem();
        }

        /// <summary>
        /// The button is greyed when none of the item is left and the shop does not sell it.
        /// </summary>
        internal void OnButtonFound(GameObject go)
        {
            go.Grayscale(TargetItem.Amount == 0 && !TargetItem.Info.IsShopItem);
        }

        internal void AfterLayout()
        {
            if (!Owner.IsDisposed)
            {
                // The info dialog opens on the popup's own light-dismiss layer.
                Owner._infoDialog = ItemInfoDialog.ShowItemInfo(Bounds, TargetItem, Owner._lightDismissLayer);
            }
        }
    }
}
