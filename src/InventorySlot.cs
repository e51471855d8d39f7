/*
 * UI control for one inventory cell, identified by row and slot index, that shows an item's view
 * and amount or an empty icon. The constructor finds child widgets, links the DraggableItem back
 * to this slot through ItemData, and forwards clicks to EventHandlers registered via
 * AddClickListener. SlotItem(Item) moves the PropertyChanged subscription from the old item to the
 * new one, so later changes to the shown item redraw the slot. _Refresh rebuilds every widget from
 * the current item and points the drag target at the loaded item object. Disposing clears the item
 * first, so no item keeps a handler that points at a disposed slot.
 */
using System;
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using SH.Model;
using SH.GUI.Control;
using UnityEngine;

//=======================================================================================
public sealed class InventorySlot : UIControl
{
	//===================================================================================
	private UILabel mAmountLabel;
	private UISprite mEmptyIcon;
	private ItemSlotView mSlotView;
	private DraggableItem mDraggable;
	private Item mItem;
	private int mRowIndex;
	private int mSlotIndex;
	/// <summary>
	/// Click listeners are invoked with this slot as sender; the event is disposed together with
	/// the slot.
	/// </summary>
	private DisposableEvent mClickEvent = new DisposableEvent();
	//===================================================================================
	public InventorySlot(GameObject aObject, int aSlotIndex, int aRowIndex)
		: base(StringTable.Get(-474641887), aObject)
	{
		mAmountLabel = MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474631756));
		mEmptyIcon = MineriaExtensions.GetChild<UISprite>(UIObject, StringTable.Get(-474636088));
		mDraggable = UIObject.GetComponent<DraggableItem>();
		mSlotView = new ItemSlotView(MineriaExtensions.GetChild<UIPrefabLoader>(UIObject, StringTable.Get(-474631528)), MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474628550)), MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474635369)));
		mRowIndex = aRowIndex;
		mSlotIndex = aSlotIndex;
		// Lets drag-and-drop handlers get from the dragged component back to this slot and its
		// indices.
		mDraggable.ItemData = this;
		MineriaExtensions.GetEventListener(UIObject).onClick = new UIEventListener.VoidDelegate(_OnClick);
		// The first refresh runs with no item, so a new slot starts out showing the empty icon.
		_Refresh();
	}
	//===================================================================================
	public DraggableItem GetDraggable()
	{
		return mDraggable;
	}
	//===================================================================================
	public void AddClickListener(EventHandler aHandler)
	{
		mClickEvent.Register(aHandler);
	}
	//===================================================================================
	public void RemoveClickListener(EventHandler aHandler)
	{
		mClickEvent.Unregister(aHandler);
	}
	//===================================================================================
	public Item SlotItem()
	{
		return mItem;
	}
	public void SlotItem(Item value)
	{
		// Assigning the same reference again is skipped, which also keeps the handler from being
		// subscribed twice.
		if (!object.ReferenceEquals(mItem, value))
		{
			if (mItem != null)
			{
				// Unsubscribes from the old item so its later changes stop redrawing this slot.
				mItem.PropertyChanged -= _OnItemPropertyChanged;
			}
			mItem = value;
			if (mItem != null)
			{
				mItem.PropertyChanged += _OnItemPropertyChanged;
			}
			_Refresh();
		}
	}
	//===================================================================================
	private void _OnItemPropertyChanged(object aSender, PropertyChangedEventArgs aArgs)
	{
		PropertyNameCollection names = new PropertyNameCollection(aArgs);
		// Only changes whose names include this one key trigger a redraw; other property changes
		// are ignored.
		if (names.Contains(new object[] { StringTable.Get(-474631756) }))
		{
			_Refresh();
		}
	}
	//===================================================================================
	protected override void _DisposeInternal()
	{
		// Routing through SlotItem(null) unsubscribes from the item and redraws it empty before
		// the base disposal runs.
		SlotItem(null);
		mClickEvent.Dispose();
		base._DisposeInternal();
	}
	//===================================================================================
	public int RowIndex
	{
		get
		{
			return mRowIndex;
		}
	}
	//===================================================================================
	public int SlotIndex
	{
		get
		{
			return mSlotIndex;
		}
	}
	//===================================================================================
	public void AddDragDropHandler(DraggableItem.DropHandler aHandler)
	{
		mDraggable.OnDragDropItem += aHandler;
	}
	//===================================================================================
	public void RemoveDragDropHandler(DraggableItem.DropHandler aHandler)
	{
		mDraggable.OnDragDropItem -= aHandler;
	}
	//===================================================================================
	private void _Refresh()
	{
		mEmptyIcon.gameObject.SetActive(mItem == null);
		mSlotView.SetItem(mItem != null ? mItem.Info : null);
		// With no item the label is hidden, but it still gets the text for 0 and the red color
		// below.
		mAmountLabel.gameObject.SetActive(!(mItem == null));
		mAmountLabel.text = string.Format(StringTable.Get(-474628156), mItem != null ? mItem.Amount : 0);
		// Red marks both an empty slot and an item with amount 0; any other amount is white.
		if (mItem == null || mItem.Amount == 0)
		{
			mAmountLabel.color = Color.red;
		}
		else
		{
			mAmountLabel.color = Color.white;
		}
		// Reassigned on every refresh, so the drag target follows whatever object the slot view
		// has loaded for the current item.
		mDraggable.DragTarget = mSlotView.GetLoadedObject();
	}
	//===================================================================================
	private void _OnClick(GameObject aObject)
	{
		mClickEvent.Invoke(this, null);
	}
	//===================================================================================
}
//=======================================================================================
