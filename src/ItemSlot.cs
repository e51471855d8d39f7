using System;
using Mineria.Data;
using SH.GUI.Control;
using UnityEngine;

/// <summary>
/// One slot of the slot panel. Its object carries the DraggableItem that holds the slot's item;
/// the border state is on while the slot's item window is open.
/// </summary>
public sealed class ItemSlot : DisposableObject
{
	private GameObject mRoot;
	private DraggableItem mDraggable;
	private int mIndex;
	private bool mBorderActive;
	private EventHandler mClick;

	public ItemSlot(GameObject root)
	{
		mRoot = root;
		mDraggable = root.GetComponent<DraggableItem>();
		root.GetEventListener().onClick = OnClick;
	}

	public void SetIndex(int index)
	{
		mIndex = index;
	}

	public void AddClickHandler(EventHandler handler)
	{
		mClick += handler;
	}

	public void RemoveClickHandler(EventHandler handler)
	{
		mClick -= handler;
	}

	public void AddDragDropHandler(DraggableItem.DropHandler handler)
	{
		if (mDraggable != null)
		{
			mDraggable.OnDragDropItem += handler;
		}
	}

	public void RemoveDragDropHandler(DraggableItem.DropHandler handler)
	{
		if (mDraggable != null)
		{
			mDraggable.OnDragDropItem -= handler;
		}
	}

	public ItemInstance GetItem()
	{
		return mDraggable != null ? mDraggable.ItemData as ItemInstance : null;
	}

	public bool IsBorderActive()
	{
		return mBorderActive;
	}

	public void SetVisible(bool visible)
	{
		mBorderActive = visible;
	}

	private void OnClick(GameObject sender)
	{
		if (mClick != null)
		{
			mClick(this, EventArgs.Empty);
		}
	}

	protected override void _DisposeInternal()
	{
		mClick = null;
		mDraggable = null;
		mRoot = null;
	}
}
