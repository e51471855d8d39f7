/*
 * Shows a grid of inventory slots that mirrors an observable item list and forwards slot clicks to
 * registered handlers. SetItems moves the change subscription to the new list, and each change
 * rebuilds the slot map. Slots for items still present are kept, new items get new slots, and
 * slots for removed items are destroyed. _InitializeDialog must run before SetItems, because it
 * creates the slot dictionary that _RefreshSlots copies.
 */
using Mineria.Data;
using Mineria.GUI;
using SH.Model;
using System.Collections.Generic;
using UnityEngine;

public sealed class ItemsDialog : UIDialog
{
	private ObservableList<Item> _Items;
	/// <summary>
	/// Maps each shown item to its slot. Because the map is keyed by item, the same item appearing
	/// twice in the list makes Dictionary.Add throw.
	/// </summary>
	private Dictionary<Item, InventorySlot> _Slots;
	/// <summary>
	/// Each registered handler receives the clicked slot.
	/// </summary>
	private DisposableEvent _Event = new DisposableEvent();

	public delegate void ItemActionHandler (InventorySlot slot);

	#region Public Methods
	public void AddItemHandler (ItemActionHandler handler)
	{
		_Event.Register(handler);
	}

	public void RemoveItemHandler (ItemActionHandler handler)
	{
		_Event.Unregister(handler);
	}

	public ObservableList<Item> GetItems () {
		return _Items;
	}

	/// <summary>
	/// Unsubscribes from the old list first so its later changes stop refreshing this dialog.
	/// Passing null destroys every slot.
	/// </summary>
	public void SetItems (ObservableList<Item> items) {
		if (_Items != null) {
			_Items.CollectionChanged -= _Items_CollectionChanged;
		}
		_Items = items;
		if (_Items != null) {
			_Items.CollectionChanged += _Items_CollectionChanged;
		}
		_RefreshSlots();
	}

	public string GetHeaderText () {
		return DialogObject.GetChild<UILabel>(StringTable.Get(-474633488), StringTable.Get(-474642339)).text;
	}

	public void SetHeaderText (string text) {
		DialogObject.GetChild<UILabel>(StringTable.Get(-474633488), StringTable.Get(-474642339)).text = text;
	}

	public string GetSubtitle () {
		return DialogObject.GetChild<UILabel>(StringTable.Get(-474636089)).text;
	}

	public void SetSubtitle (string text) {
		DialogObject.GetChild<UILabel>(StringTable.Get(-474636089)).text = text;
	}
	#endregion

	#region Private Methods
	private void _Items_CollectionChanged (object sender, CollectionChangedEventArgs e) {
		_RefreshSlots();
	}

	/// <summary>
	/// The current map is copied so reused slots can be removed from the copy; whatever remains
	/// belongs to items that are gone. For example, old items A and B with a new list of B and C
	/// keep B's slot, create one for C and destroy A's.
	/// </summary>
	private void _RefreshSlots () {
		var previousSlots = new Dictionary<Item, InventorySlot>(_Slots);
		_Slots.Clear();
		if (_Items != null) {
			var grid = DialogObject.GetChild<UIGrid>(StringTable.Get(-474618076));
			foreach (var item in _Items) {
				InventorySlot slot;
				if (previousSlots.ContainsKey(item)) {
					slot = previousSlots[item];
					previousSlots.Remove(item);
				} else {
					// New slots cannot be dragged, and their click closure raises _Event with that
					// slot.
					slot = new InventorySlot(grid.gameObject, 0, 0);
					slot.GetDraggable().enabled = false;
					slot.SlotItem(item);
					slot.AddClickListener((sender, args) => _Event.Invoke(slot));
				}
				_Slots.Add(item, slot);
			}
			// Lays out the grid again after slots were added or reused.
			grid.Reposition();
		}
		// This runs even when _Items is null, so every previous slot is destroyed.
		_DestroySlots(previousSlots);
	}

	private void _DestroySlots (Dictionary<Item, InventorySlot> slots) {
		foreach (var slot in slots.Values) {
			ResourceHelper.DestroyObject(slot);
		}
		slots.Clear();
	}
	#endregion

	#region Construction
	protected void _InitializeDialog () {
		var screenSize = AppEnvironment.GetManualScreenSize();
		// Offsets the dialog 330 units below the top edge from the centre; a manual screen height
		// of 1080 gives y = 540 - 330 = 210.
		DialogObject.transform.localPosition = new Vector3(0f, screenSize.y / 2f - 180f - 150f, 0f);
		_animation = AnimationType.None;
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
		_Slots = new Dictionary<Item, InventorySlot>();
	}

	protected override void _DestroyDialog () {
		// Detaching through SetItems(null) unsubscribes and destroys the slots before the event is
		// disposed.
		SetItems(null);
		_Event.Dispose();
		base._DestroyDialog();
	}

	public static ItemsDialog Create () {
		return CreateDialog<ItemsDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474677154));
	}
	#endregion
}
