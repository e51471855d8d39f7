/*
 * A dialog of four tabs for a continent, where a tap selects a tab only while the continent's
 * details allow that index, and a marker sprite slides above the chosen tab. Confirming sends one
 * of four server requests, picked by the tabIndex the dialog was opened with and carrying the
 * selected tab, with a blocking dialog shown until the reply. Per-tab click state and per-request
 * state live in small context objects that keep a reference to the owning dialog.
 */
using Mineria.GUI;
using UnityEngine;

public sealed partial class TabSelectionDialog : UIDialog
{
	private UISprite selectionMarker;

	private GameObject[] tabs;

	/// <summary>
	/// -1 means nothing is selected, and confirm does nothing until a tab is picked.
	/// </summary>
	private int selectedTab = -1;

	public int GetSelectedTab()
	{
		return selectedTab;
	}

	public void SetSelectedTab(int tab)
	{
		// Reselecting the current tab does nothing. A value outside 0 to 3 is still stored but
		// hides the marker.
		if (selectedTab != tab)
		{
			selectedTab = tab;
			if (0 <= tab && tab < tabs.Length)
			{
				selectionMarker.gameObject.SetActive(true);
				// Slides the marker over 0.15 seconds to 30 units above the tab's local position.
				TweenPosition.Begin(selectionMarker.gameObject, 0.15f, tabs[selectedTab].transform.localPosition + Vector3.up * 30f);
			}
			else
			{
				selectionMarker.gameObject.SetActive(false);
			}
		}
	}

	protected void _InitializeDialog(Continent continent, int tabIndex)
	{
		InitContext context = new InitContext();
		context.info = continent;
		context.tabIndex = tabIndex;
		context.owner = this;
		_backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
		selectionMarker = DialogObject.GetChild<UISprite>(StringTable.igx(-474633952));
		selectionMarker.gameObject.SetActive(false);
		// Exactly four tabs; index i is also the value passed to Details.IsNotScheduled.
		tabs = new GameObject[4];
		tabs[0] = DialogObject.GetChild(StringTable.igx(-474633936));
		tabs[1] = DialogObject.GetChild(StringTable.igx(-474633972));
		tabs[2] = DialogObject.GetChild(StringTable.igx(-474633959));
		tabs[3] = DialogObject.GetChild(StringTable.igx(-474633749));
		for (int i = 0; i < tabs.Length; i++)
		{
			TabClickContext click = new TabClickContext();
			click.context = context;
			click.tabIndex = i;
			// Tabs for which IsNotScheduled is false are greyed but still get a click handler.
			tabs[i].Grayscale(!context.info.Details.IsNotScheduled(i));
			// += adds to any handlers already on the tab, while the confirm button's handler below
			// is replaced with =.
			tabs[i].GetEventListener().onClick += click.OnTabClicked;
		}
		DialogObject.GetEventListener(StringTable.igx(-474633755)).onClick = context.OnConfirmClicked;
	}

	private void RequestStatus()
	{
		// The blocking dialog is opened before the request and closed in the context's reply
		// handler; the selected tab goes in Count.
		TabDataContext context = new TabDataContext();
		context.owner = this;
		context.token = BlockingDialog.CreateBlockingDialog();
		new StatusQueryHandler().WithRequest(new PlayerActionRequest
		{
			Count = GetSelectedTab()
		}).SetDeferredHandler(new ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback(context.OnResponse));
	}

	private void RequestGuildData()
	{
		GuildTabDataContext context = new GuildTabDataContext();
		context.owner = this;
		context.token = BlockingDialog.CreateBlockingDialog();
		BoundListView handler = new BoundListView();
		ProfileUpdateRequest request = new ProfileUpdateRequest();
		// Build carries the player's guild id and WriteVersion the selected tab;
		// RequestGuildDetails builds the same request for a different handler.
		request.Build = Player.Current.GuildInfo.GuildID;
		request.WriteVersion(GetSelectedTab());
		handler.WithRequest(request).SetDeferredHandler(new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback(context.OnResponse));
	}

	private void RequestTabDetails()
	{
		TabDetailsContext context = new TabDetailsContext();
		context.owner = this;
		context.token = BlockingDialog.CreateBlockingDialog();
		new ArmyRequestHandler().WithRequest(new PlayerActionRequest
		{
			Count = GetSelectedTab()
		}).SetDeferredHandler(new ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback(context.OnResponse));
	}

	private void RequestGuildDetails()
	{
		GuildDetailsContext context = new GuildDetailsContext();
		context.owner = this;
		context.token = BlockingDialog.CreateBlockingDialog();
		UnitListRequest handler = new UnitListRequest();
		ProfileUpdateRequest request = new ProfileUpdateRequest();
		request.Build = Player.Current.GuildInfo.GuildID;
		request.WriteVersion(GetSelectedTab());
		handler.WithRequest(request).SetDeferredHandler(new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback(context.OnResponse));
	}

	public static TabSelectionDialog Open(Continent continent, int tabIndex)
	{
		// The continent and tabIndex are forwarded through CreateDialog to _InitializeDialog.
		return CreateDialog<TabSelectionDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474633738), continent, tabIndex);
	}

	private sealed partial class GuildDetailsContext
	{
		/// <summary>
		/// Closed on every reply, successful or not.
		/// </summary>
		internal BlockingDialog token;

		internal TabSelectionDialog owner;

		internal void OnResponse(PlayerSyncResponse response, ManagedSocket socket)
		{
			// A successful choice closes the selection; a failed one leaves it open to retry.
			token.CloseDialog();
			if (Mineria.Network.BaseResponse.SUCCESS(response))
			{
				owner.CloseDialog();
			}
		}
	}

	private sealed partial class TabDetailsContext
	{
		internal BlockingDialog token;

		internal TabSelectionDialog owner;

		internal void OnResponse(CityOverviewResponse response, ManagedSocket socket)
		{
			// A successful choice closes the selection; a failed one leaves it open to retry.
			token.CloseDialog();
			if (Mineria.Network.BaseResponse.SUCCESS(response))
			{
				owner.CloseDialog();
			}
		}
	}

	private sealed partial class InitContext
	{
		internal Continent info;

		internal int tabIndex;

		internal TabSelectionDialog owner;

		/// <summary>
		/// Confirms the selected tab with the request of the panel state the dialog was opened for:
		/// 0 clan switch, 1 player switch, 4 player and 5 clan faction selection.
		/// </summary>
		internal void OnConfirmClicked(GameObject go)
		{
			if (owner.GetSelectedTab() < 0)
			{
				return;
			}
			// Any other tabIndex, such as 2 or 3, makes confirm do nothing.
			switch (tabIndex)
			{
				case 0:
					owner.RequestGuildData();
					break;
				case 1:
					owner.RequestStatus();
					break;
				case 4:
					owner.RequestTabDetails();
					break;
				case 5:
					owner.RequestGuildDetails();
					break;
			}
		}
	}

	private sealed partial class GuildTabDataContext
	{
		internal BlockingDialog token;

		internal TabSelectionDialog owner;

		internal void OnResponse(PlayerSyncResponse response, ManagedSocket socket)
		{
			// A successful choice closes the selection; a failed one leaves it open to retry.
			token.CloseDialog();
			if (Mineria.Network.BaseResponse.SUCCESS(response))
			{
				owner.CloseDialog();
			}
		}
	}

	private sealed partial class TabClickContext
	{
		internal int tabIndex;

		internal InitContext context;

		internal void OnTabClicked(GameObject go)
		{
			// Greyed tabs ignore taps; the check runs again on each tap rather than reusing the
			// greying done at opening.
			if (context.info.Details.IsNotScheduled(tabIndex))
			{
				context.owner.SetSelectedTab(tabIndex);
			}
		}
	}

	private sealed partial class TabDataContext
	{
		internal BlockingDialog token;

		internal TabSelectionDialog owner;

		internal void OnResponse(CityOverviewResponse response, ManagedSocket socket)
		{
			// A successful choice closes the selection; a failed one leaves it open to retry.
			token.CloseDialog();
			if (Mineria.Network.BaseResponse.SUCCESS(response))
			{
				owner.CloseDialog();
			}
		}
	}
}
