/*
 * Shows a grid of item slots for one section, opening an item action popup when a slot is clicked
 * and pruning slots whose items run out. _InitializeBadges reads the DialogArguments built by
 * ShowDialog, keeps each catalog item whose attribute 8 points at the section, and subscribes to
 * ResourceStock. Closing the action popup or a stock event both lead to _OnItemsUpdated, which
 * drops non-shop slots the player no longer owns. _DestroyDialog clears the section's buffs and
 * unsubscribes, and the back action rebuilds the dialog from the same arguments.
 */
using System;
using SH.Model;
using UnityEngine;
using Mineria;
using Mineria.GUI;

public sealed partial class ItemListDialog : ControlGridDialog
{
	#region private sealed class ShopItemEntry
	
	private sealed partial class ShopItemEntry
	{
		/// <summary>
		/// One entry per slot; it links a slot's click to its owning dialog.
		/// </summary>
		internal ItemSlotControl item;
		
		internal ItemListDialog owner;

		/// <summary>
		/// Opens the item's actions over the slot, in UI units.
		/// </summary>
		internal void OnItemClick(UnityEngine.GameObject go)
		{
			// The slot's world position is turned into screen pixels and divided by the manual
			// scale to get UI units. Example: a point at (500, 300) gives a rectangle from (412,
			// 214), 176 by 172, centred on the slot.
			UnityEngine.Vector3 pt = UICamera.current.GetComponent<UnityEngine.Camera>().WorldToScreenPoint(item.UIObject.transform.position) / AppEnvironment.GetManualScale();
			owner.OpenDialog(item, new UnityEngine.Rect(pt.x - 88f, pt.y - 86f, 176f, 172f));
		}
	}
	#endregion
	
	#region private sealed class DialogArguments
	
	private sealed class DialogArguments
	{
		/// <summary>
		/// The section id; attribute 8 of each catalog item is compared with it.
		/// </summary>
		public int TargetId;
		
		public LordInfo Lord;
		
		public ItemActionDialog2.ItemSource Source;
	}
	#endregion
	
	#region private DialogArguments _initializeParameter
	
	private ItemListDialog.DialogArguments _initializeParameter;
	#endregion
	
	#region private int _sectionTypeId
	
	private int _sectionTypeId;
	#endregion
	
	#region private LordInfo _currentPlayer
	
	private LordInfo _currentPlayer;
	#endregion

	#region protected override void _InitializeBadges(GameObject backgroundObject, object initializeData)
	
	protected override void _InitializeBadges(GameObject backgroundObject, object initializeData)
	{
		// The cast needs a DialogArguments object, as built by ShowDialog and passed again by
		// _HostedDialogHandler.
		_initializeParameter = (ItemListDialog.DialogArguments) initializeData;
		_sectionTypeId = _initializeParameter.TargetId;
		_currentPlayer = _initializeParameter.Lord;

		var section = ConfigTable.Current.GetEntry(_sectionTypeId);

		SetTitle(section.Name);
		cellSize = new Vector2(580.0F, 600.0F);
		cellPadding = new Vector2(24.0F, 24.0F);
		stretchCells = true;
		isLocked = true;
		hasResourceHeader = true;
		layoutMode = ControlGridDialog.GridLayoutMode.Grid;

		for (int i = 0; i < ItemCatalog.Current.Info.Length; i++)
		{
			var itemType = ItemCatalog.Current.FindItem(ItemCatalog.Current.Info[i].ItemType);

			var prerequisite = itemType.FindAttribute(8);

			if (prerequisite != null && prerequisite.ObjectID == _sectionTypeId)
			{
				// && binds tighter than ||: shop items are always shown, and other items only when
				// Source is not 0 and the player owns at least one.
				if (itemType.IsShopItem || _initializeParameter.Source != 0 && Player.Current.CountItems(itemType.ItemType) > 0)
				{
					var wrapper = new ShopItemEntry();
					wrapper.owner = this;
					wrapper.item = new ItemSlotControl(backgroundObject);
					// The price label is hidden only when the source is the shop.
					wrapper.item.SetShowPriceLabel(_initializeParameter.Source != ItemActionDialog2.ItemSource.Shop);
					// Amounts are hidden when a lord was passed in.
					wrapper.item.SetHideAmount(_initializeParameter.Lord != null);
					wrapper.item.SetInfo(itemType);
					wrapper.item.SetLabelText(section.Name);
					wrapper.item.UIObject.GetEventListener().onClick = wrapper.OnItemClick;
					controls.Add(wrapper.item);
				}
			}
		}

		// Any stock change re-checks the slots; the listener is removed in _DestroyDialog.
		ResourceStock.Current.AddListener(_OnEquipDialogClosed);
	}
	#endregion

	#region private void OpenDialog(ItemSlotControl item, Rect bounds)
	
	private void OpenDialog(ItemSlotControl item, Rect bounds)
	{
		// Closing the popup re-checks the slots, as a use may have spent the last copy.
		ItemActionDialog2.Show(bounds, item.GetInfo(), _currentPlayer, _initializeParameter.Source).OnDialogClosed += _RestoreHostedDialogState;
	}
	#endregion
	
	#region private void _OnEquipDialogClosed(object sender, EventArgs e)
	
	private void _OnEquipDialogClosed(object sender, EventArgs e)
	{
		_OnItemsUpdated();
	}
	#endregion
	
	#region private void _OnItemsUpdated()
	
	private void _OnItemsUpdated()
	{
		var i = 0;
		var remove = false;
		// i is not advanced after a removal because the next control has moved into slot i.
		while (i < controls.Count)
		{
			var button = controls[i] as ItemSlotControl;

			// Shop items stay even at zero; only non-shop items the player has run out of are
			// disposed.
			if (button != null && !button.GetInfo().IsShopItem && Player.Current.CountItems(button.GetInfo().ItemType) == 0)
			{
				controls.RemoveAt(i);
				button.Dispose();
				remove = true;
			}
			else i += 1;
		}

		// The grid is refreshed only when at least one slot was removed.
		if(remove)
			RefreshDialog();
	}
	#endregion

	#region protected override void _DestroyDialog()
	
	protected override void _DestroyDialog()
	{
		// Buffs stored under the section id are cleared before the base teardown.
		if (ResourceStock.Current.GetBuffCount(_sectionTypeId) > 0)
		{
			ResourceStock.Current.RemoveBuffs(_sectionTypeId);
		}

		ResourceStock.Current.RemoveListener(_OnEquipDialogClosed);

		base._DestroyDialog();
	}
	#endregion

	#region public static ItemListDialog ShowDialog(IHostingDialog hostingDialog, int badge_type_id, LordInfo currentPlayer, ItemActionDialog2.ItemSource dialogType)
	
	public static ItemListDialog ShowDialog(IHostingDialog hostingDialog, int badge_type_id, LordInfo currentPlayer, ItemActionDialog2.ItemSource dialogType)
	{
		ItemListDialog dialog = CreateDialog<ItemListDialog>(hostingDialog, StringTable.igx(-474656287), new ItemListDialog.DialogArguments() {
			TargetId = badge_type_id,
			Lord = currentPlayer,
			Source = dialogType
		});
		// The new dialog is handed to the host before it is returned.
		hostingDialog.HostDialog(dialog);
		return dialog;
	}
	#endregion

	#region private IHostedDialog _HostedDialogHandler(IHostingDialog hostingDialog, IHostedDialog hostedDialog)
	
	private IHostedDialog _HostedDialogHandler(IHostingDialog hostingDialog, IHostedDialog hostedDialog)
	{
		// Create as back action
		return CreateDialog<ItemListDialog>(hostingDialog, StringTable.igx(-474656287), _initializeParameter);
	}
	#endregion
	
	#region void _RestoreHostedDialogState(UIDialog Sender)
	
	void _RestoreHostedDialogState(UIDialog Sender)
	{
		_OnItemsUpdated();
	}
	#endregion

	public override Mineria.GUI.IHostedDialogBackAction BackAction
	{
		get
		{
			return new Mineria.GUI.SimpleGoBackAction(_HostedDialogHandler, this.GetType());
		}
	}
}
