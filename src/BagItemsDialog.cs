/*
 * Shows a list of bag items in a badge view, sorted by rarity and then by item type. Tapping a
 * badge opens an ItemActionDialog near it, and choosing Use or Equip there calls Item.UseItem.
 * While open, the dialog listens to the player's item list and drops entries whose Amount has
 * reached zero. Its back action rebuilds a new dialog from the remaining items.
 */
using System;
using System.Collections.Generic;
using SH.Model;
using UnityEngine;

public sealed partial class BagItemsDialog : ResourceBadgeDialog
{

    /// <summary>
    /// The comparer delegate is created on first use and shared by all instances.
    /// </summary>
    private static Comparison<Item> _SortFactory;

    private List<Item> data = new List<Item>();

    protected override void SetupContent(GameObject gameObject, object obj)
    {
        IsReady = true;
        ShowResources = true;
        BadgeView.BadgeSize = new Vector2(580, 600);
        BadgeView.BadgeMargin = new Vector2(24, 24);
        List<Item> list = obj as List<Item>;
        // For a null, non-list or empty argument no factory or data is assigned, but the item-list
        // subscription below is still made.
        if (list != null && list.Count > 0)
        {
            List<Item> tmp = list;
            if (_SortFactory == null)
            {
                _SortFactory = _SortComperatorFactory;
            }
            // List.Sort works in place, so the caller's list is reordered as well.
            tmp.Sort(_SortFactory);
            data.AddRange(list);
            // The first sorted item alone decides the badge factory, so every badge in the view
            // uses the same factory type.
            if (data[0].Info.IsBuff)
            {
                BadgeView.Factory = new BadgeFactory(PrefabLabelControl.BadgeSourceData.Bag, false, HandleOnSelectBuffItem);
            }
            else
            {
                BadgeView.Factory = new BadgeFactory2(PrefabLabelControl.BadgeSourceData.Bag, false, HandleOnSelectItem);
            }
            BadgeView.Data = data;
        }
        Player.Current.itemList.PropertyChanged += HandlePropertyChanged;
    }

    private void HandlePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        HandlePropertyChanged();
    }

    private void HandleOnSelectBuffItem(VirtualBadgeView buff)
    {
        // The badge's world position becomes a screen point, is divided by the manual scale, and
        // is used as the centre of a 200 by 200 anchor rect.
        Vector3 pos = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(buff.UIObject.transform.position) / AppEnvironment.GetManualScale();
        ShowPanel(Player.Current.FindItem(buff.GetInfo().ItemType), new Rect(pos.x - 100, pos.y - 100, 200, 200));
    }

    private void HandleOnSelectItem(BadgeItemControl item)
    {
        Vector3 pos = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(item.UIObject.transform.position) / AppEnvironment.GetManualScale();
        ShowPanel(Player.Current.FindItem(item.GetInfo().ItemType), new Rect(pos.x - 100, pos.y - 100, 200, 200));
    }
    /// <summary>
    /// 显示道具详细
    /// </summary>
    /// <param name="item"></param>
    private void ShowPanel(Item item, Rect rect)
    {
        // When the player no longer holds an item of that type, no action dialog opens.
        if (item != null)
        {
            ItemActionDialog tmp = ItemActionDialog.Create(rect, item, item.GetActionForBag());
            tmp.AddListener(HandleCloseDialog);
        }
    }
    /// <summary>
    /// Use and equip go through the item's own use rules.
    /// </summary>
    private void HandleCloseDialog(Item item, ItemAction option, object passin)
    {
        if (option == ItemAction.Use || option == ItemAction.Equip)
        {
            Item.UseItem(Player.Current, item.Type);
        }
    }

    /// <summary>
    /// The index advances only when nothing was removed, so adjacent zero entries are all caught.
    /// Example: amounts [0, 0, 5] remove index 0 twice and leave [5]. The view is refreshed only if
    /// something was removed.
    /// </summary>
    private void HandlePropertyChanged()
    {
        bool isChanged = false;
        int i = 0;
        while (i < data.Count)
        {
            if (data[i].Amount == 0)
            {
                data.RemoveAt(i);
                isChanged = true;
            }
            else
            {
                i++;
            }
        }
        if (isChanged)
        {
            BadgeView.UpdateView();
        }
    }

    protected override void _DestroyDialog()
    {
        // Unsubscribes before the base teardown, then clears the item list.
        Player.Current.itemList.PropertyChanged -= HandlePropertyChanged;
        base._DestroyDialog();
        ResourceHelper.DestroyAndClear(ref data);
    }

    public static BagItemsDialog Show(Mineria.GUI.IHostingDialog parent, List<Item> itemList)
    {
        BagItemsDialog result = Mineria.GUI.UIDialog.CreateDialog<BagItemsDialog>(parent, "tip_dialog_bag", itemList);
        parent.HostDialog(result);
        return result;
    }
    /// <summary>
    /// 处理后退操作
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="dialog"></param>
    /// <returns></returns>
    private Mineria.GUI.IHostedDialog HandleCreateHostedDialog(Mineria.GUI.IHostingDialog parent, Mineria.GUI.IHostedDialog dialog)
    {
        // The rebuilt dialog receives this dialog's already filtered list, which its SetupContent
        // sorts and copies again.
        return Mineria.GUI.UIDialog.CreateDialog<BagItemsDialog>(parent, "tip_dialog_bag", this.data);
    }
    #region 内联方法
    /// <summary>
    /// Orders by ascending Rarity and breaks ties by ascending ItemType. Example: (rarity 1, type
    /// 7) comes before (rarity 1, type 9), which comes before (rarity 2, type 3).
    /// </summary>
    private static int _SortComperatorFactory(Item item, Item item1)
    {
        int i;
        if (item.Info.Rarity == item1.Info.Rarity)
        {
            i = item.Info.ItemType.CompareTo(item1.Info.ItemType);
        }
        else
        {
            i = item.Info.Rarity.CompareTo(item1.Info.Rarity);
        }
        return i;
    }
    #endregion

    public override Mineria.GUI.IHostedDialogBackAction BackAction
    {
        get
        {
            return new Mineria.GUI.SimpleGoBackAction(HandleCreateHostedDialog, this.GetType());
        }
    }
}
