/*
 * Shows a light-dismiss popup anchored to a rectangle, with two buttons that each open a
 * single-select options dialog listing one item type, 49 or 50. Picking an item uses it for the
 * current player and closes the popup. At most one child dialog is held: SetCurrentDialog destroys
 * the previous one, and _DestroyDialog clears it before the base teardown.
 */
using UnityEngine;
using System;
using SH.Model;
using Mineria.GUI;
using Mineria.Utils;
using Mineria.Data;

using Action = System.Action;

public sealed partial class ItemUseDialog : AnchoredPopupDialog
{
    Rect _container;
    UIDialog _itemDialog;

    protected UIDialog GetCurrentDialog()
    {
        return _itemDialog;
    }

    /// <summary>
    /// Destroys any child dialog held before storing the new one; passing null only destroys it.
    /// </summary>
    protected void SetCurrentDialog( UIDialog value )
    {
        ResourceHelper.DestroyAndClear( ref _itemDialog );
        _itemDialog = value;
    }

    protected void _InitializeDialog( Rect dialogRect )
    {
        // Light-dismiss background with the full-screen effect turned off.
        _backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;

        // The equip button also gets an OnFound callback, so its sprite can be changed when the
        // button object is found.
        AnchoredPopupDialog.ButtonSpec[] buttons = new AnchoredPopupDialog.ButtonSpec[] {
            new AnchoredPopupDialog.ButtonSpec() { ObjectPath = "BUTTON_CHARACTER_EQUIP", OnPressed = (Action)OnEquip, OnFound = new ValueCallback<GameObject>( _UpdateDropObject ) },
            new AnchoredPopupDialog.ButtonSpec() { ObjectPath = "BUTTON_INVENTORY", OnPressed = (Action)OnStorage }
        };

        SetMessage( Localization.Get( "BUTTON_KVK_LEADER" ) );
        // _container keeps the laid-out popup rectangle, so the child dialogs can anchor to it.
        _container = LayoutPopup(
            dialogRect,
            CreateButtons(
                DialogObject,
                buttons ),
                16f, 12f, 20f, 6f,
                AnchoredPopupDialog.ArrowSide.Top );
    }

    void OnEquip()
    {
        // With no item of type 49 a notice is shown instead of the picker.
        if( Player.Current.CountItems( 49 ) > 0 )
        {
            OptionsDialog d = OptionsDialog.ShowDialog( OptionsDialog.DialogMode.SingleSelect, new ItemReward[]{ new ItemReward() { Item = Player.Current.FindOrCreateItem( 49 ) } }, LightDismissLayer, _container );
            d.AddItemListener( new ValueCallback<Item>( _OnEquipItemSelected ) );
            SetCurrentDialog( d );
        }
        else
        {
            MessageDialog2.ShowNotice( Localization.Get( "UI_ERROR_INSUFFICIENT_STORAGE" ) );
        }
    }

    void OnStorage()
    {
        // Unlike OnEquip, this path checks no item count before opening the picker.
        OptionsDialog d = OptionsDialog.ShowDialog( OptionsDialog.DialogMode.SingleSelect, new ItemReward[]{ new ItemReward() { Item = Player.Current.FindOrCreateItem( 50 ) } }, LightDismissLayer, _container );
        d.AddItemListener( new ValueCallback<Item>( _OnStorageItemSelected ) );
        SetCurrentDialog( d );
    }

    protected override void _DestroyDialog()
    {
        SetCurrentDialog( null );

        base._DestroyDialog();
    }

    public static ItemUseDialog CreateDialog2( Rect dialogRect)
    {
        return UIDialog.CreateDialog<ItemUseDialog>( GameViewHelper.GetRootObject(), "Popups/DialogMenus/KvK_EquipReward_Presentation", dialogRect );
    }

    void _OnEquipItemSelected( Item item )
    {
        // Uses the item by the selected entry's type, then closes this popup, which also destroys
        // the child dialog through _DestroyDialog.
        Item.UseItem( Player.Current, item.Type );
        CloseDialog();
    }

    void _OnStorageItemSelected( Item item )
    {
        Item.UseItem( Player.Current, item.Type );
        CloseDialog();
    }

    static void _UpdateDropObject( GameObject obj )
    {
        // The sprite is swapped only when the count of type 49 is zero; otherwise it is left as it
        // is.
        if( Player.Current.CountItems( 49 ) == 0 )
        {
            obj.GetComponent<UISprite>().spriteName = "Seasonal_Dialog_Emblem_NO_Equip_Drop";
        }
    }

}
