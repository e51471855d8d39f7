/*
 * Shows a virtualized list of other players that it loads from a server request. The constructor
 * sizes and places the list container from the screen size, binds the list view to an observable
 * player list, and then calls RefreshList, which shows a loading sprite and sends the request. A
 * successful response goes through OnPlayersLoaded to ShowPlayers, which replaces the list
 * contents and shows the empty label when no players came back. Clicking an item leaves that
 * player as the only selected one and opens a confirmation dialog placed over the item.
 */
using System.Collections.Generic;

public sealed class CityListControl : Mineria.GUI.UIControl
{
	private Mineria.GUI.VirtualizedListView listView;

	private UISprite loadingSprite;

	private UILabel emptyLabel;

	private Mineria.Data.ObservableList<Player> players;

	public CityListControl(UnityEngine.GameObject gameObject) : base(StringTable.Get(-474655001), gameObject)
	{
		UnityEngine.Vector2 screenSize = AppEnvironment.GetManualScreenSize();
		UIWidget component = base.UIObject.GetChild<UIWidget>(StringTable.Get(-474624897));
		// The container is 580 units narrower than the screen. For example, a 1920-wide screen
		// gives a width of 1340.
		component.width = (int)(screenSize.x - 580f);
		// The container sits 156 below the middle of the space left after 128 units. For example,
		// a height of 1080 gives (1080 - 128) / 2 - 156 = 320.
		component.transform.localPosition = new UnityEngine.Vector3(0f, (screenSize.y - 128f) / 2f - 156f, 0f);
		this.players = new Mineria.Data.ObservableList<Player>();
		this.listView = base.UIObject.GetChild<Mineria.GUI.VirtualizedListView>(new object[]
		{
			StringTable.Get(-474624463),
			StringTable.Get(-474624897)
		});
		this.listView.Factory = new ListItemFactory7(new LordListItem.ItemCallback(this.OnItemClicked));
		// Because the view is bound to this observable list, the later Clear and AddRange calls
		// update it without binding again.
		this.listView.Data = this.players;
		this.loadingSprite = this.listView.GetChild<UISprite>(new object[]
		{
			StringTable.Get(-474624496)
		});
		this.emptyLabel = this.listView.GetChild<UILabel>(new object[]
		{
			StringTable.Get(-474639621)
		});
		this.RefreshList();
	}

	protected override void _DisposeInternal()
	{
		ResourceHelper.DestroyAndClear(ref this.listView);
		base._DisposeInternal();
	}

	private void RefreshList()
	{
		this.loadingSprite.gameObject.SetActive(true);
		// The empty label is hidden here and shown again only by ShowPlayers when the result is
		// empty.
		this.emptyLabel.gameObject.SetActive(false);
		this.players.Clear();
		new ArmyListRequest().WithRequest(new AccountRequestBody()).SetDeferredHandler(new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(this.OnPlayersLoaded));
	}

	private void ShowPlayers(Player[] list)
	{
		// The response is deferred, so it can arrive after the control is disposed; in that case
		// the UI is left untouched.
		if (!this._isDisposed)
		{
			this.loadingSprite.gameObject.SetActive(false);
			this.players.Clear();
			this.players.AddRange(list);
			if (list.Length == 0)
			{
				this.emptyLabel.gameObject.SetActive(true);
				this.emptyLabel.text = Localization.Get(StringTable.Get(-474648539));
			}
		}
	}

	private void OnItemClicked(LordListItem item)
	{
		Player player = item.Data as Player;
		if (player != null)
		{
			player.IsSelected = true;
			for (int i = 0; i < this.players.Count; i++)
			{
				// Clearing every other selected flag keeps at most one player selected.
				if (this.players[i].IsSelected && this.players[i] != player)
				{
					this.players[i].IsSelected = false;
				}
			}
		}
		// The world position becomes a screen point, and dividing by the manual scale brings it
		// into the same units as the item's width and height.
		UnityEngine.Vector3 vector = UICamera.current.GetComponent<UnityEngine.Camera>().WorldToScreenPoint(item.UIObject.transform.position) / AppEnvironment.GetManualScale();
		// The rect is centred on the item. For example, a centre x of 400 and a width of 200 give
		// x = 300.
		ConfirmationDialog.Show(new UnityEngine.Rect(vector.x - (float)(item.Item.width / 2), vector.y - (float)(item.Item.height / 2), (float)item.Item.width, (float)item.Item.height), item.Data as Player, this.players);
	}

	private void OnPlayersLoaded(BuildingUpgradeCompletedTask response, ManagedSocket socket)
	{
		// A failed response leaves the loading sprite shown and the list empty.
		if (Mineria.Network.BaseResponse.SUCCESS(response))
		{
			this.ShowPlayers(response.OtherPlayers);
		}
	}
}
