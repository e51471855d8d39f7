/*
 * Base for a side panel that lists items in a virtualized list and tracks one GiftOffer as its
 * selection. A subclass calls _InitializeDialog, which sizes the background, parks the panel off
 * to the right, binds an empty observable list to the list view, lets OnInitializeList fill it,
 * queues the slide-in and finally sets the first selection. _DestroyDialog releases the view and
 * then the list before the base teardown.
 */
using System;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

public abstract partial class ItemListDialog2 : UIDialog
{
	protected VirtualizedListView itemListView;
	protected ObservableList<Item> items;
	protected bool isReady;
	/// <summary>
	/// SetSelection writes this and then notifies the subclass; writing the field directly skips
	/// OnSelectionChanged.
	/// </summary>
	protected GiftOffer selection;

	protected abstract void OnSelectionChanged();

	protected abstract void OnInitializeList();

	protected ItemListDialog2()
	{
	}

	public GiftOffer GetSelection()
	{
		return selection;
	}

	public void SetSelection(GiftOffer offer)
	{
		selection = offer;
		OnSelectionChanged();
	}

	public string GetHeaderText()
	{
		// GetHeaderText and SetHeaderText look the label up with the same three names, so change
		// both together.
		return MineriaExtensions.GetChild<UILabel>(DialogObject, new object[] { StringTable.igx(-474631528), StringTable.igx(-474633488), StringTable.igx(-474622391) }).text;
	}

	public void SetHeaderText(string text)
	{
		MineriaExtensions.GetChild<UILabel>(DialogObject, new object[] { StringTable.igx(-474631528), StringTable.igx(-474633488), StringTable.igx(-474622391) }).text = text;
	}

	protected void _InitializeDialog(GiftOffer offer)
	{
		DialogLayoutContext layout = new DialogLayoutContext();
		layout.owner = this;
		_backgroundMode = UIDialog.BackgroundMode.BlockedAndTapToDismiss;
		_fullScreenEffect = UIDialog.FullScreenEffect.Disabled;

		layout.screenSize = AppEnvironment.GetManualScreenSize();
		layout.background = MineriaExtensions.GetChild<UISprite>(DialogObject, StringTable.igx(-474631528));
		layout.background.height = (int)layout.screenSize.y;
		layout.background.width = 720;
		// The panel starts half a screen plus half its width to the right. For example, a
		// 1280-wide screen gives 640 + 360 = 1000, which puts its left edge at 640, the screen's
		// right edge.
		DialogObject.transform.localPosition = new Vector3(layout.screenSize.x / 2f + layout.background.width / 2, 0f, DialogObject.transform.localPosition.z);

		items = new ObservableList<Item>();
		UIScrollView scrollView = MineriaExtensions.GetChild<UIScrollView>(DialogObject, StringTable.igx(-474624463));
		itemListView = MineriaExtensions.GetChild<VirtualizedListView>(scrollView, new object[] { StringTable.igx(-474624897) });
		itemListView.transform.localPosition = new Vector3(0f, layout.screenSize.y / 2f - 128f, 0f);
		// The view is bound before OnInitializeList runs, so the items the subclass adds go into
		// the list the view already holds.
		itemListView.Data = items;
		itemListView.Factory = new GuildListItemFactory();

		OnInitializeList();
		UpdateManager.BeginInvoke(new Action(layout.SlideIn));
		// The selection is set last, so OnSelectionChanged sees the filled list.
		SetSelection(offer);
	}

	protected override void _DestroyDialog()
	{
		ResourceHelper.DestroyAndClear(ref itemListView);
		ResourceHelper.DestroyAndClear(ref items);
		base._DestroyDialog();
	}

	private sealed partial class DialogLayoutContext
	{
		/// <summary>
		/// SlideIn runs after _InitializeDialog returns, so it uses the screen size and background
		/// captured here.
		/// </summary>
		internal Vector2 screenSize;
		internal UISprite background;
		internal ItemListDialog2 owner;

		/// <summary>
		/// Slides the panel in from the right until its right edge meets the screen's.
		/// </summary>
		internal void SlideIn()
		{
			// The target x is half the screen minus half the panel, for example 640 - 360 = 280,
			// reached over 0.3 seconds.
			TweenPosition.Begin(owner.DialogObject, 0.3f, new Vector3(screenSize.x / 2f - background.width / 2, 0f, owner.DialogObject.transform.localPosition.z));
		}
	}
}
