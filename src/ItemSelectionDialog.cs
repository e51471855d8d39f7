/*
 * Lists, as badges, the items of one attribute kind, optionally narrowed by a sub-attribute. An
 * item is listed if it is sold in the shop, or if a category is given and the player owns at least
 * one. SetupContent reads the DialogArguments passed through CreateDialog, fills and sorts an
 * observable list, and hands it to the badge view. Picking a badge opens an ItemActionDialog2 near
 * it; when that closes, non-shop items the player no longer owns are dropped. Back navigation
 * builds a fresh dialog from the same arguments.
 */
using System;
using UnityEngine;

public sealed class ItemSelectionDialog : ResourceBadgeDialog
{
    private sealed class DialogArguments
    {
        public Int32 Kind;
        public Int32 Filter;
        public ItemActionDialog2.ItemSource Category;
        public SH.Model.LordInfo Lord;
    }

    private DialogArguments _Params;

    /*
     * Dynamics.
     */
    private Mineria.Data.ObservableList<ItemData> _List;

    /// <summary>
    /// Returns a back action for the dialog, if any.
    /// </summary>
    public override Mineria.GUI.IHostedDialogBackAction BackAction
    {
        get
        {
            return (new Mineria.GUI.SimpleGoBackAction(_CloneDialog, this.GetType()));
        }
    }

    protected override void SetupContent(UnityEngine.GameObject dialogObject, System.Object obj)
    {
        // The object must be the DialogArguments passed by Create or _CloneDialog; any other type
        // leaves _Params null, and the next line dereferences it.
        _Params = obj as DialogArguments;

        //- Initialize base.
        DialogTitle(ItemEffect.LookupKey(_Params.Kind));
        BadgeView.BadgeSize = new Vector2(580f, 600f);
        BadgeView.BadgeMargin = new Vector2(24f, 24f);
        IsReady = true;
        ShowResources = true;
        _List = new Mineria.Data.ObservableList<ItemData>();
        foreach (ItemData bii in ItemCatalog.Current.Info)
        {
            //- Should it be shown?
            if (bii.AttributeType == _Params.Kind)
            {
                //- Show a subattribute?
                if (_Params.Filter >= 0)
                {
                    // A negative Filter turns this check off. Otherwise the item needs attribute
                    // 19 with a value equal to Filter.
                    if (!(bii.HasAttribute(19)) ||
                        bii.GetAttributeValue(19) != _Params.Filter)
                    {
                        continue;
                    }
                }

                // Shop items are always kept. Other items are kept only when a category is set and
                // the player holds at least one.
                if (
                    (bii.IsShopItem) ||
                    (_Params.Category != ItemActionDialog2.ItemSource.None && Player.Current.CountItems(bii.ItemType) > 0)
                    )
                {
                    _List.Add(bii);
                }
            }
        }
        // Sorts by ascending Quantity, then by ItemType; quantities 3 and 1 put the 1 first.
        _List.Sort(__sortBagItemInfos);

        BadgeView.Factory = new BadgeFactory2(PrefabLabelControl.BadgeSourceData.Item, _Params.Lord != null, (bii) => { __onItemSelected(bii); });
        BadgeView.Data = _List;
    }

    void __onItemSelected(BadgeItemControl itemControl)
    {
        //- Get the center point.
        UnityEngine.Vector3 pt = AppEnvironment.GetManualScreenSize() / 2f;
        // Without a current UI camera the popup centres on the screen. Otherwise the badge's world
        // position is turned into a screen point and divided by the manual scale.
        if (UICamera.current != null)
        {
            pt = UICamera.current.GetComponent<UnityEngine.Camera>().WorldToScreenPoint(itemControl.UIObject.transform.position) / AppEnvironment.GetManualScale();
        }
        // A 200 by 200 rectangle centred on the point.
        __onItemSelected(itemControl, new UnityEngine.Rect(pt.x - 100, pt.y - 100, 200, 200));
    }

    void __onItemSelected(BadgeItemControl itemControl, UnityEngine.Rect rect)
    {
        ItemActionDialog2.Show(rect, itemControl.GetInfo(), _Params.Lord, _Params.Category).OnDialogClosed += __onDismiss;
    }

    void __refresh()
    {
        Boolean refresh = false;

        //- Check for which items no longer belong.
        Int32 j = 0;
        // Removes in place; j advances only when nothing was removed, so the element that shifts
        // into slot j is checked too.
        while (j < _List.Count)
        {
            if (!_List[j].IsShopItem && Player.Current.CountItems(_List[j].ItemType) == 0)
            {
                _List.RemoveAt(j);
                refresh = true;
            }
            else
            {
                ++j;
            }
        }

        //- Refresh items.
        if (refresh)
        {
            // The view is redrawn only when at least one item was removed.
            BadgeView.UpdateView();
        }
    }

    protected override void _DestroyDialog()
    {
        //- Update local inventory.
        switch (_Params.Kind)
        {
            case 2:
                if (ResourceStock.Current.GetAttributeCount(2) > 0)
                {
                    ResourceStock.Current.RemoveAttribute(2);
                }
                break;
            case 6:
                if (ResourceStock.Current.GetAttributeCount(6) > 0)
                {
                    ResourceStock.Current.RemoveAttribute(6);
                }
                break;
            case 9:
                if (ResourceStock.Current.GetResourceCount(_Params.Filter) > 0)
                {
                    ResourceStock.Current.RemoveResources(_Params.Filter);
                }
                break;
        }

        // The base dialog is destroyed first; the list is cleared only afterwards.
        base._DestroyDialog();

        //- Dispose of data.
        ResourceHelper.DestroyAndClear(ref _List);
    }

    public static ItemSelectionDialog Create(Mineria.GUI.IHostingDialog h, Int32 Attribute, Int32 SubAttribute, SH.Model.LordInfo Lord, ItemActionDialog2.ItemSource category)
    {
        var bagDialog = Mineria.GUI.UIDialog.CreateDialog<ItemSelectionDialog>(h, StringTable.Get(-474656287), new DialogArguments()
        {
            Kind = Attribute,
            Filter = SubAttribute,
            Lord = Lord,
            Category = category
        });
        h.HostDialog(bagDialog);

        return (bagDialog);
    }

    private Mineria.GUI.IHostedDialog _CloneDialog(Mineria.GUI.IHostingDialog h, Mineria.GUI.IHostedDialog d)
    {
        // The clone reuses the same DialogArguments instance, not a copy.
        var bagDialog = Mineria.GUI.UIDialog.CreateDialog<ItemSelectionDialog>(h, StringTable.Get(-474656287), _Params);
        return (bagDialog);
    }

    private static Int32 __sortBagItemInfos(ItemData a, ItemData b)
    {
        return a.Quantity == b.Quantity ? a.ItemType.CompareTo(b.ItemType) : a.Quantity.CompareTo(b.Quantity);
    }

    void __onDismiss(Mineria.GUI.UIDialog d)
    {
        __refresh();
    }
}
