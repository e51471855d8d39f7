/// <summary>
/// Guild search panel that sizes its list view to the screen, binds an observable guild list to a
/// virtualized list view, and runs searches from the text field's submit or the search button. A
/// search needs at least three characters; it clears the list, shows the loading image and sends
/// either a multi-guild request or a request scoped to the player's faction. Each response handler
/// fills the list or shows a no-result text. Selecting an item unselects the others and forwards
/// the event to registered listeners, which are released on dispose together with the list view.
/// </summary>
public sealed class GuildSearchPanel : Mineria.GUI.UIControl
{
	private Mineria.GUI.VirtualizedListView _VirtualizedListView;
	private UILabel _MessageLabel;
	private UILabel _NoResultLabel;
	private UIInput _FindGuildLineEdit;
	private UISprite _LoadingImage;

    private Mineria.Data.ObservableList<Guild> m_guildList;
	/// <summary>
	/// Chooses between the multi-realm texts and request and the region texts and request; set once
	/// in the constructor.
	/// </summary>
	private bool IsMultiGuild;
	/// <summary>
	/// Holds the listeners added through AddSelectionListener and is disposed with the panel.
	/// </summary>
	private Mineria.Data.DisposableEvent _onSelectCallBackHandler = new Mineria.Data.DisposableEvent();

	/// <summary>
	/// Initializes a new instance of the <see cref="GuildSearchPanel"/> class.
	/// </summary>
    /// <param name="uiObject">Ui object.</param>
    public GuildSearchPanel(UnityEngine.GameObject uiObject, bool isMultiGuild, bool isFirstSearch) : base("GuildSearchListDialog", uiObject)
    {
		// Example: on a 1920 by 1080 screen the list background becomes 1340 wide and sits at y =
		// 116.
		var screenSize = AppEnvironment.GetManualScreenSize();

		var scrollViewBg = UIObject.GetChild<UIWidget>("GuildNameListView");
		scrollViewBg.width = (int)(screenSize.x - 580);
		scrollViewBg.transform.localPosition = new UnityEngine.Vector3(0, (screenSize.y - 128) / 2 - 360, 0);

		// Init variable
		IsMultiGuild = isMultiGuild;
        m_guildList = new Mineria.Data.ObservableList<Guild>();

		// Init child
		_VirtualizedListView = UIObject.GetChild<Mineria.GUI.VirtualizedListView>("GuildNameListView", "GuildNameListView");
		// The factory reports selections to _OnSelectCallBackHandler, and Data binds m_guildList,
		// so later Clear and AddRange calls on it drive what the view shows.
		_VirtualizedListView.Factory = new ListItemFactory10(_OnSelectCallBackHandler);
		_VirtualizedListView.Data = m_guildList;
		_LoadingImage = _VirtualizedListView.GetChild<UISprite>("Loading");

		_NoResultLabel = _VirtualizedListView.GetChild<UILabel>("NotingRes");
		_MessageLabel = UIObject.GetChild<UILabel>("pc_text_0", "SearchResult");
		_FindGuildLineEdit = UIObject.GetChild<UIInput>("pc_text", "pc_text_field");
		_FindGuildLineEdit.GetEventListener().onSubmit = _TryGetGuildList;
		// The input label width also follows screen width, for example 812 on a 1920 wide screen.
		_FindGuildLineEdit.label.width = (int)AppEnvironment.GetManualScreenSize().x - 1108;
		var button = UIObject.GetChild("pc_text", "search").GetEventListener();
		button.onClick = _TryGetGuildList;
			
		// In multi-guild mode the panel starts with the not-in-any-alliance text shown; a first
		// search below replaces it with the loading image.
		if (IsMultiGuild)
		{
			_MessageLabel.text = Localization.Get("MULTI_REALM_INSERT_ALLIANCE");
			_LoadingImage.gameObject.SetActive(false);
			_NoResultLabel.gameObject.SetActive(true);
			_NoResultLabel.text = Localization.Get("MULTI_REALM_NOT_IN_ANY_ALLIANCE");
		}
		else
		{
			_MessageLabel.text = Localization.Get("REGION_INSERT_ALLIANCE");
		}

		if (isFirstSearch)
		{
			_LoadingImage.gameObject.SetActive(true);
			_NoResultLabel.gameObject.SetActive(false);
		
			// The response arrives through the handler passed to SetDeferredHandler, which receives
			// success results too and checks response.Error itself.
			new GuildMembersRequest4().WithRequest(new ProfileUpdateRequest()).SetDeferredHandler(_HandleResponse);
		}
    }

	/// <summary>
	/// Appends handler
	/// </summary>
	/// <param name="onSelectCallBackHandler">On select call back handler.</param>
	public void AddSelectionListener(ValueCallback<GuildListItem2> onSelectCallBackHandler)
	{
		_onSelectCallBackHandler.Register(onSelectCallBackHandler);
	}

	/// <summary>
	/// Removes handler
	/// </summary>
	/// <param name="onSelectCallBackHandler">On select call back handler.</param>
	public void RemoveSelectionListener(ValueCallback<GuildListItem2> onSelectCallBackHandler)
	{
		_onSelectCallBackHandler.Unregister(onSelectCallBackHandler);
	}
    
    protected override void _DisposeInternal()
    {
		_onSelectCallBackHandler.Dispose();
		ResourceHelper.DestroyAndClear(ref _VirtualizedListView);
        base._DisposeInternal();
    }

	private void _OnSelectCallBackHandler(GuildListItem2 eventData)
	{
		// Items whose data is not a Guild skip the selection update but still reach the listeners.
		var selectedInfo = eventData.Data as Guild;
		if (selectedInfo != null)
		{
			for (int i = 0; i < m_guildList.Count; i++)
			{
				// Compares by reference, so only the chosen instance stays selected.
				if(m_guildList[i].IsSelected && (m_guildList[i] != selectedInfo))
				{
					m_guildList[i].IsSelected = false;
				}
			}
			selectedInfo.IsSelected = true;
		}
		_onSelectCallBackHandler.Invoke(eventData);
	}

    private void _TryGetGuildList(UnityEngine.GameObject sender)
    {
        // A term shorter than three characters, for example "ab", shows an error and sends
        // nothing.
        if (!string.IsNullOrEmpty(_FindGuildLineEdit.value) && _FindGuildLineEdit.value.Length >= 3)
        {
			_LoadingImage.gameObject.SetActive(true);
			_NoResultLabel.gameObject.SetActive(false);
			_MessageLabel.text = Localization.Get("MULTI_REALM_INSERT_ALLIANCE");
			
			// The list is emptied before the request, so old results are gone while loading.
			m_guildList.Clear();
			if (IsMultiGuild)
			{
				new ServerListRequest().WithRequest(new ProfileUpdateRequest() { Token = _FindGuildLineEdit.value }).SetDeferredHandler(_HandleMultiGuildResponse);
			}
			else
			{
				// Region searches pass the player's faction in Page.
				new ReportRequest2().WithRequest(new ProfileUpdateRequest() { Token = _FindGuildLineEdit.value, Page = Player.Current.Faction }).SetDeferredHandler(_HandleGuildResponse);
			}
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_SEARCH_TERM_TOO_SHORT);
        }
    }

    private void _HandleResponse(Guild[] guilds)
	{
		// Responses arriving after disposal are ignored. The list is replaced rather than merged,
		// and guilds must not be null.
		if(!_isDisposed)
		{
			_LoadingImage.gameObject.SetActive(false);
			m_guildList.Clear();
			m_guildList.AddRange(guilds);
			if (guilds.Length == 0)
			{
				_NoResultLabel.gameObject.SetActive(true);
				_NoResultLabel.text = Localization.Get(IsMultiGuild ? "MULTI_REALM_NONE_FOUND" : "REGION_NONE_FOUND");
			}
		}
	}

    /// <summary>
    /// Handles the first-search reply: a non-empty TroopGroups fills the list, while an empty or
    /// missing one hides the loading image and shows a prompt text instead of a none-found text.
    /// </summary>
    private void _HandleResponse(PlayerSyncResponse response, ManagedSocket raw)
    {
		if (response != null && response.Error == null && !IsDisposed)
		{
			if (response.TroopGroups != null && response.TroopGroups.Length > 0)
			{
				_HandleResponse(response.TroopGroups);
			}
			else
			{
				_LoadingImage.gameObject.SetActive(false);
				_NoResultLabel.gameObject.SetActive(true);
				_NoResultLabel.text = Localization.Get(IsMultiGuild? "MULTI_REALM_NOT_IN_ANY_ALLIANCE" : "REGION_INSERT_ALLIANCE_NAME");
			}
		}
    }

    private void _HandleMultiGuildResponse(PlayerSyncResponse guildListResponse, ManagedSocket raw)
    {
		if (guildListResponse != null && guildListResponse.Error == null)
		{
			// These handlers skip the disposed check, and a null TroopGroups is passed on as an
			// empty result.
			_HandleResponse(guildListResponse.TroopGroups ?? new Guild[0]);
		}
    }

    /// <summary>
    /// Same as the multi-guild handler; the two differ only in which request registers them.
    /// </summary>
    private void _HandleGuildResponse(PlayerSyncResponse guildListResponse, ManagedSocket raw)
    {
		if (guildListResponse != null && guildListResponse.Error == null)
		{
			_HandleResponse(guildListResponse.TroopGroups ?? new Guild[0]);
		}
    }
}
