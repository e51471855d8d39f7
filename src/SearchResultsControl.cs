/*
 * Provides a search box that sends the typed name to the server and lists the resulting players in
 * a virtualized picker. In world-chat mode it sends a second kind of request with only the name
 * and is labelled as a guild search. A search needs at least three characters; it shows the
 * activity indicator, clears old results and sends the request. Both response handlers feed one
 * method, which fills the observable list bound to the picker and shows a no-results label when
 * the result is empty. Picking an entry makes that player the only one selected and raises the
 * selection event.
 */
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using SH;
using SH.Model;
using SH.Scene;
using UnityEngine;

public sealed class SearchResultsControl : UIControl
{
	private VirtualizedListView _PlayerPicker;
	private UIInput _SearchInput;
	private UISprite _ActivityIndicator;
	private UILabel _Label;
	private ObservableList<Player> _PlayerData;
	private bool _IsWorldChat;
	private DisposableEvent _Event = new DisposableEvent();

	#region Construct / Dispose (1)
	/// <summary>
	/// Sizes the picker to the manual screen size; the clip area is 580 units narrower than the
	/// screen.
	/// </summary>
	public
	SearchResultsControl (GameObject parent, bool isWorldChat) : base("PickSpecificPlayer_ScreenTitle", parent) {
		var vSize = AppEnvironment.GetManualScreenSize();
		var clipRect = UIObject.GetChild<UIWidget>("Control Panel - Picker List Background");
		clipRect.width = (int)(vSize.x - 580);
		clipRect.transform.localPosition = new Vector3(0, (vSize.y-128) / 2f - 360f, 0);
		
		_IsWorldChat = isWorldChat;
		_PlayerData = new ObservableList<Player>();

		_PlayerPicker = UIObject.GetChild<VirtualizedListView>("Control Panel - Scrollable - Picker List", "Control Panel - Picker List Background");


		// The factory calls _Picker_Submit whenever a row is chosen.
		_PlayerPicker.Factory = new ListItemFactory7(_Picker_Submit);
		// Binding the observable list lets the picker follow Clear and AddRange without further
		// calls.
		_PlayerPicker.Data = _PlayerData;

		_ActivityIndicator = _PlayerPicker.GetChild<UISprite>("Clipping/Safe/ActivityIndicator");
		_Label = _PlayerPicker.GetChild<UILabel>("Clipping/Safe/Label");
		

		_SearchInput = UIObject.GetChild<UIInput>("Control Panel - Search Component", "Home Page - Search Textbox");
		// Submitting in the text field and clicking the search button run the same search.
		_SearchInput.GetEventListener().onSubmit = SearchButton_OnClick;

		((UIWidget)_SearchInput.label).width = (int)AppEnvironment.GetManualScreenSize().x - 1108;
		var text = UIObject.GetChild("Control Panel - Search Component", "Control Panel - Search Button");
		text.GetEventListener().onClick = SearchButton_OnClick;

		// Before any search, the label shows a prompt that matches the mode.
		_Label.gameObject.SetActive(true);
		_Label.text = Localization.Get(_IsWorldChat ? "SearchForAGuild" : "SearchForAPlayer");

	}
	#endregion

	#region Methods (3)
	// Public Methods (2) 

	public void AddSelectionHandler (ValueCallback<LordListItem> eventListener)
	{
		_Event.Register(eventListener);
	}

	public void RemoveSelectionHandler (ValueCallback<LordListItem> eventListener)
	{
		_Event.Unregister(eventListener);
	}
	// Private Methods 

	private void _Picker_Submit (LordListItem item) {
		// Non-player data skips the selection update but still raises the event.
		var player = item.Data as Player;
		if (player != null) {
			player.IsSelected = true;
			for (int i = 0; i < _PlayerData.Count; i++) {
				// Casting to object compares references, so only this exact instance stays
				// selected even if Player overrides equality.
				if (_PlayerData[i].IsSelected && (object)_PlayerData[i] != (object)player) {
					_PlayerData[i].IsSelected = false;
				}
			}
		}
		_Event.Invoke(item);
	}

	private void SearchButton_OnClick (UnityEngine.GameObject obj) {
		// "ab" fails the three-character minimum and shows the too-short error instead of
		// searching.
		if (!string.IsNullOrEmpty(_SearchInput.value) && _SearchInput.value.Length >= 3) {
			_ActivityIndicator.gameObject.SetActive(true);
			_Label.gameObject.SetActive(false);
			// Old results are cleared right away so they vanish while the request is pending.
			_PlayerData.Clear();

			if (_IsWorldChat)
			{
				new CancelMarchRequest().WithRequest(new AccountRequestBody
					{
						Name = _SearchInput.value
					})
					.SetDeferredHandler(_GuildSearchRequestCallback);
			}
			else
			{
				new OpponentSearchRequest().WithRequest(new AccountRequestBody
					{
						Name = _SearchInput.value,
						Faction = Player.Current.Faction
					})
					.SetDeferredHandler(_PlayerSearchRequestCallback);
			}
		} else {
			MessageDialog2.ShowErrorCode(ServerError.ERROR_SEARCH_TERM_TOO_SHORT);
		}
	}

	private void _OpponentSearchRequestCallback (Player[] result) {
		// The response can arrive after the control is disposed; the guard skips touching
		// destroyed widgets.
		if (!_isDisposed) {
			_ActivityIndicator.gameObject.SetActive(false);
			_PlayerData.Clear();
			_PlayerData.AddRange(result);
			if(result.Length == 0)
			{
				_Label.gameObject.SetActive(true);
				_Label.text = Localization.Get("NoSearchResultsFound");
			}
		}
	}

	private void _GuildSearchRequestCallback (BuildingUpgradeCompletedTask response, ManagedSocket socket) {
		// A null response or one with an error never reaches the shared handler, so the list and
		// the indicator stay as they were.
		if (response != null && response.Error == null) {
			_OpponentSearchRequestCallback(response.OtherPlayers);
		}
	}

	private void _PlayerSearchRequestCallback (BuildingUpgradeCompletedTask response, ManagedSocket socket) {
		if (response != null && response.Error == null) {
			_OpponentSearchRequestCallback(response.OtherPlayers);
		}
	}
	#endregion

	#region Dispose Handling (1)
	protected override
	void
	_DisposeInternal () {
		// Handlers are released before the picker is destroyed, then the base class finishes
		// disposal.
		_Event.Dispose();
		ResourceHelper.DestroyAndClear(ref _PlayerPicker);
		base._DisposeInternal();
	}
	#endregion

}
