/*
 * Panel that lists guilds on one of two boards, chosen by TabMode, and reloads the list from the
 * server whenever the current player's matching property changes. Construction sizes the panel
 * from the screen, binds a VirtualizedListView to an ObservableList of Guild and sends the first
 * request. Each response replaces the list contents, and an empty result shows a board-specific
 * message. Clicking a row makes that guild the only selected one and opens a per-board dialog
 * placed over the row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using SH.GUI.Dialog;

public sealed partial class GuildRosterPanel : UIControl {
	public enum TabMode {
		StatsBoard,
		PowerBoard
	}


	/// <summary>
	/// Null when the owning dialog is not a GuildDialog; it is only passed on to the dialogs opened
	/// on click.
	/// </summary>
	private GuildDialog mGuildDialog;

	private VirtualizedListView mListView;
	private UILabel mNoResultDesc;
	private UILabel mLoadingHeader;
	private UISprite mLoadingIcon;

	private TabMode mMode;
	private ObservableList<Guild> mItems;


	public GuildRosterPanel(GameObject parent, UIDialog dialog, TabMode mode)
		: base("ObjGuildRankPage", parent) {
		mGuildDialog = dialog as GuildDialog;

		// Hook up events
		Player.Current.PropertyChanged += this._OnPropertyChanged;

		Vector2 screenSize = AppEnvironment.GetManualScreenSize();

		UIWidget panel = UIObject.GetChild<UIWidget>("Panel");
		// Leaves 580 units for the surrounding UI, e.g. a 1920-wide screen gives a width of 1340;
		// the vertical offset on a 1080-high screen is (1080-128)/2-156 = 320.
		panel.width = (int)(screenSize.x - 580);
		panel.transform.localPosition = new Vector3(0, (screenSize.y - 128) / 2 - 156);

		mMode = mode;
		mItems = new ObservableList<Guild>();

		mListView = UIObject.GetChild<VirtualizedListView>("Frame", "Panel");
		// Both boards use the same item factory; only the click handler differs.
		switch (mMode) {
			case TabMode.StatsBoard:
				mListView.Factory = new ListItemFactory10(this._OnItemClick);
				break;
			case TabMode.PowerBoard:
				mListView.Factory = new ListItemFactory10(this._OnPowerClick);
				break;
		}
		mListView.Data = mItems;
		mLoadingIcon = mListView.GetChild<UISprite>("Loading Icon");
		mLoadingHeader = mListView.GetChild<UILabel>("Description");
		mNoResultDesc = UIObject.GetChild<UILabel>("Label", "Description");

		// Initialize Control
		this._OnPropertyChanged();
	}


	/// <summary>
	/// Each board reloads only when its own property name is among the changed names.
	/// </summary>
	private void _OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
		PropertyNameCollection nameList = new PropertyNameCollection(e);
		switch (mMode) {
			case TabMode.StatsBoard: {
					if (nameList.Contains(StringTable.igx(-474638509)))
						this._OnPropertyChanged();
				}
				break;
			case TabMode.PowerBoard: {
					if (nameList.Contains(StringTable.igx(-474636997)))
						this._OnPropertyChanged();
				}
				break;
		}
	}


	/// <summary>
	/// Sets the empty-state text and sends the board's request; the result arrives later through
	/// the deferred handler, so the old rows stay until then.
	/// </summary>
	private void _OnPropertyChanged() {
		switch (mMode) {
			case TabMode.StatsBoard: {
					mNoResultDesc.text = Localization.Get("GuildStatsBoardNoResult");
					new CatalogQuery().WithRequest(new ProfileUpdateRequest()).SetDeferredHandler(this._OnStatsResponse);
				}
				break;
			case TabMode.PowerBoard: {
					mNoResultDesc.text = Localization.Get("GuildCombatBoardNoString");
					new Request915Handler().WithRequest(new ProfileUpdateRequest()).SetDeferredHandler(this._OnPowerResponse);
				}
				break;
		}
	}


	/// <summary>
	/// Without this, Player.Current keeps a reference to the panel and keeps invoking it after
	/// disposal.
	/// </summary>
	protected override void _DisposeInternal() {
		Player.Current.PropertyChanged -= this._OnPropertyChanged;
		ResourceHelper.DestroyAndClear(ref mListView);

		base._DisposeInternal();
	}


	/// <summary>
	/// Clears IsSelected on every other selected guild first so at most one row stays highlighted;
	/// a non-Guild item skips selection but still opens the dialog, with null as the guild.
	/// </summary>
	private void _OnItemClick(GuildListItem2 e) {
		Guild data = e.Data as Guild;
		if (data != null) {
			for (int i = 0; i < mItems.Count; i++) {
				if (mItems[i].IsSelected && mItems[i] != data)
					mItems[i].IsSelected = false;
			}
			data.IsSelected = true;
		}

		// Converts the row's world position to screen coordinates divided by the manual scale,
		// then builds a rect of the row's size centred there, e.g. a 600x100 row at (400,300)
		// gives a rect starting at (100,250).
		Vector3 screenPos = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(e.UIObject.transform.position) / AppEnvironment.GetManualScale();
		GuildActionDialog.CreateGuildDialog(new Rect(screenPos.x - e.Item.width / 2, screenPos.y - e.Item.height / 2, e.Item.width, e.Item.height), e.Data as Guild, mGuildDialog);
	}


	/// <summary>
	/// Same selection and positioning as _OnItemClick, but opens GuildExitDialog.
	/// </summary>
	private void _OnPowerClick(GuildListItem2 e) {
		Guild data = e.Data as Guild;
		if (data != null) {
			for (int i = 0; i < mItems.Count; i++) {
				if (mItems[i].IsSelected && mItems[i] != data)
					mItems[i].IsSelected = false;
			}
			data.IsSelected = true;
		}

		Vector3 screenPos = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(e.UIObject.transform.position) / AppEnvironment.GetManualScale();
		GuildExitDialog.Open(new Rect(screenPos.x - e.Item.width / 2, screenPos.y - e.Item.height / 2, e.Item.width, e.Item.height), e.Data as Guild, mGuildDialog);
	}


	private void _OnSuccess(Guild[] items) {
		// A response that arrives after disposal is ignored.
		if (_isDisposed) return;

		mLoadingIcon.gameObject.SetActive(false);
		// Replacing rather than appending keeps the list equal to the latest response.
		mItems.Clear();
		mItems.AddRange(items);

		if (items.Length == 0) {
			mLoadingHeader.gameObject.SetActive(true);
			switch (mMode) {
				case TabMode.StatsBoard:
					mLoadingHeader.text = Localization.Get("GuildGuildStatsNorank");
					break;
				case TabMode.PowerBoard:
					mLoadingHeader.text = Localization.Get("PowerBoardNoString");
					break;
			}
		} else {
			mLoadingHeader.gameObject.SetActive(false);
		}
	}


	private void _OnStatsResponse(PlayerSyncResponse response, ManagedSocket socket) {
		// A null list in a successful response counts as empty and shows the no-rank message; a
		// failed response leaves the list untouched.
		if (BaseResponse.SUCCESS(response)) _OnSuccess(response.TroopGroups ?? new Guild[0]);
	}

	private void _OnPowerResponse(PlayerSyncResponse response, ManagedSocket socket) {
		if (BaseResponse.SUCCESS(response)) _OnSuccess(response.TroopGroups ?? new Guild[0]);
	}

} // class
