/*
 * Popup offering actions for one item, anchored to a rectangle, with an item info dialog opened
 * beside it. _InitializeDialog chooses the buttons: only Gift when a lord is given; otherwise Use
 * when the player owns the usable item, plus, for shop items, Buy from the shop source or
 * Buy-and-use from the resource source when none are owned. DialogContext holds the item and the
 * owner, forwards button presses to the owner's handlers, and greys buttons when they are found.
 * The info dialog opens on a later update, at the laid-out bounds, or at an empty rectangle with
 * the popup hidden when there are no buttons. Destroying the popup also closes that info dialog.
 */
using System;
using System.Collections.Generic;
using Mineria.Utils;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed partial class ItemActionDialog2 : AnchoredPopupDialog
{
	//===================================================================================
	public enum ItemSource
	{
		Shop = 0,
		Resource = 1,
		None = 2,
	}
	//===================================================================================
	private sealed partial class DialogContext
	{
		internal ItemData item;
		internal ItemActionDialog2 owner;

		internal void OnGift() { owner._OnGift(); }
		internal void OnUse() { owner._OnUse(); }
		internal void OnBuy() { owner._OnBuy(); }
		internal void OnBuyAndUse() { owner._OnBuyAndUse(); }

		/// <summary>
		/// Use is greyed while the player owns none of the item.
		/// </summary>
		internal void OnUseButtonFound(GameObject go)
		{
			go.Grayscale(Player.Current.CountItems(item.ItemType) <= 0);
		}

		/// <summary>
		/// The buy buttons are greyed when the player's gems don't cover one item.
		/// </summary>
		internal void OnBuyButtonFound(GameObject go)
		{
			go.Grayscale(Player.Current.Gem < item.Price);
		}

		/// <summary>
		/// Uses the same gem test as the plain Buy button: greyed when gems are below one item's
		/// price.
		/// </summary>
		internal void OnBuyAndUseButtonFound(GameObject go)
		{
			go.Grayscale(Player.Current.Gem < item.Price);
		}

		internal void ShowInfo()
		{
			// Used when no buttons were laid out, so there are no popup bounds to place the info
			// dialog against.
			ShowInfoAt(new Rect(0f, 0f, 0f, 0f));
		}

		internal void ShowInfoAt(Rect bounds)
		{
			// This runs from a deferred invoke and the popup may already be disposed by then; in
			// that case no info dialog is opened.
			if (!owner.IsDisposed)
			{
				// The info dialog is given a new Item with the player's current count of this
				// type, and it is stored on the owner so _DestroyDialog can close it.
				owner.mInfoDialog = ItemInfoDialog.ShowItemInfo(bounds, new Item() { Type = item.ItemType, Amount = Player.Current.CountItems(item.ItemType) }, owner._lightDismissLayer);
			}
		}
	}
	//===================================================================================
	private sealed partial class ButtonLayoutContext
	{
		/// <summary>
		/// The rectangle returned by LayoutPopup, which places the info dialog next to the laid-out
		/// buttons.
		/// </summary>
		internal Rect bounds;
		internal DialogContext context;

		internal void ShowInfo()
		{
			context.ShowInfoAt(bounds);
		}
	}
	//===================================================================================
	private ItemInfoDialog mInfoDialog;
	private ItemData mItem;
	private LordInfo mLord;
	//===================================================================================
	protected void _InitializeDialog(Rect aRect, ItemData aItem, LordInfo aLord, ItemSource aSource)
	{
		DialogContext context = new DialogContext();
		context.item = aItem;
		context.owner = this;
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
		_animation = AnimationType.Expand;
		// mItem and the context share the same ItemData, so button callbacks and the owner's
		// handlers act on one item.
		mItem = context.item;
		mLord = aLord;

		List<ButtonSpec> buttons = new List<ButtonSpec>();
		if (aLord != null)
		{
			buttons.Add(new ButtonSpec() { ObjectPath = StringTable.Get(-474662563), OnPressed = new Action(context.OnGift) });
		}
		else
		{
			// hasItem also decides whether the resource source gets Buy-and-use, which is offered
			// only while none are owned.
			bool hasItem = Player.Current.CountItems(context.item.ItemType) > 0;
			if (hasItem && context.item.IsUsable)
			{
				buttons.Add(new ButtonSpec() { ObjectPath = StringTable.Get(-474661340), OnFound = new ValueCallback<GameObject>(context.OnUseButtonFound), OnPressed = new Action(context.OnUse) });
			}
			if (context.item.IsShopItem)
			{
				// ItemSource.None adds no buy button, and neither does an item that is not a shop
				// item.
				if (aSource == ItemSource.Shop)
				{
					buttons.Add(new ButtonSpec() { ObjectPath = StringTable.Get(-474676750), OnFound = new ValueCallback<GameObject>(context.OnBuyButtonFound), OnPressed = new Action(context.OnBuy) });
				}
				else if (aSource == ItemSource.Resource && !hasItem)
				{
					buttons.Add(new ButtonSpec() { ObjectPath = StringTable.Get(-474676782), OnFound = new ValueCallback<GameObject>(context.OnBuyAndUseButtonFound), OnPressed = new Action(context.OnBuyAndUse) });
				}
			}
		}

		// Zero buttons is possible, for example an owned item that is not usable and not sold.
		if (buttons.Count > 0)
		{
			ButtonLayoutContext layout = new ButtonLayoutContext();
			layout.context = context;
			SetMessage(Localization.Get(StringTable.Get(-474657898)));
			UIWidget[] widgets = CreateButtons(DialogObject, buttons.ToArray());
			layout.bounds = LayoutPopup(aRect, widgets, 16f, 12f, 16f, 6f, ArrowSide.Top);
			// Deferred to a later update, so the info dialog opens after this initialisation has
			// finished, using the bounds just computed.
			UpdateManager.BeginInvoke(new Action(layout.ShowInfo));
		}
		else
		{
			UpdateManager.BeginInvoke(new Action(context.ShowInfo));
			// Hides the empty popup so that only the info dialog is visible.
			DialogObject.SetActive(false);
		}
	}
	//===================================================================================
	protected override void _DestroyDialog()
	{
		// The info dialog is closed before the base teardown and the field is cleared, so it
		// cannot be closed twice.
		if (mInfoDialog != null)
		{
			mInfoDialog.CloseDialog();
			mInfoDialog = null;
		}
		base._DestroyDialog();
	}
	//===================================================================================
	private void _OnGift()
	{
		if (mLord != null)
		{
			// Shows a confirmation message naming the item and the lord; nothing is gifted at this
			// point.
			MessageDialog dialog = MessageDialog.CreateMessage(Localization.Get(StringTable.Get(-474647090)), TextHelper.FormatLocalized(StringTable.Get(-474676812), new object[] { mItem.Name, mLord.Name }), mItem.GetAttributeValue(11));
			MineriaExtensions.GetChild<UILocalize>(dialog.DialogObject, new object[] { StringTable.Get(-474628355), StringTable.Get(-474628401), StringTable.Get(-474624785) }).key = StringTable.Get(-474676629);
			// The gift is sent only when this message is dismissed, through _OnGiftConfirmed.
			dialog.AddDismissListener(new Action(_OnGiftConfirmed));
		}
		// The popup closes whether or not a lord was set.
		CloseDialog();
	}
	//===================================================================================
	private void _OnUse()
	{
		Item.UseItem(Player.Current, mItem.ItemType);
		CloseDialog();
	}
	//===================================================================================
	private void _OnBuy()
	{
		Player.Current.BuyItem(mItem);
		CloseDialog();
	}
	//===================================================================================
	private void _OnBuyAndUse()
	{
		Player.Current.BuyItemWithNotice(mItem, false);
		// The count is checked right after the purchase call, and the item is used only if at
		// least one is owned at that point.
		if (Player.Current.CountItems(mItem.ItemType) > 0)
		{
			Item.UseItem(Player.Current, mItem.ItemType);
		}
		CloseDialog();
	}
	//===================================================================================
	public static ItemActionDialog2 Show(Rect aRect, ItemData aItem, LordInfo aLord, ItemSource aSource)
	{
		return UIDialog.CreateDialog<ItemActionDialog2>(GameViewHelper.GetRootObject(), "MsgBox", aRect, aItem, aLord, aSource);
	}
	//===================================================================================
	private void _OnGiftConfirmed()
	{
		// Uses the lord and item stored at initialisation, because the popup has already closed
		// when the message is dismissed.
		Player.Current.GiftItemToLord(mLord, mItem);
	}
	//===================================================================================
}
