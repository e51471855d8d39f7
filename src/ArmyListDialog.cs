/*
 * Shows a server-supplied list for one map cell. The constructor sizes the content widget from the
 * manual screen size and binds the list view to an empty observable list. It then derives a zone
 * value from the cell and sends it in a request. OnArmiesReceived hides a child object and appends
 * the response's Buildings to that list. Tapping a row opens the profile of the lord attached to
 * that row.
 */
using System;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using SH.Model;

public sealed class ArmyListDialog : UIControl
{
	private UIWidget contentWidget;
	private VirtualizedListView2 listView;
	private ObservableList<ItemInfo2> items;
	public ArmyListDialog(GameObject gameObject, MapCell cell) : base(StringTable.igx(-474646048), gameObject)
	{
		Vector2 screenSize = AppEnvironment.GetManualScreenSize();
		contentWidget = UIObject.GetChild<UIWidget>(StringTable.igx(-474624897));
		contentWidget.width = (int)(screenSize.x - 580);
		contentWidget.transform.localPosition = new Vector3(-2.5f, (screenSize.y - 128) / 2, 0);
		items = new ObservableList<ItemInfo2>();
		listView = UIObject.GetChild<VirtualizedListView2>(StringTable.igx(-474639868));
		listView.Data = items;
		listView.Factory = new RowItemFactory(new Action<ListEntryItem>(OnItemClicked));
		listView.ViewSize = AppEnvironment.GetManualScreenSize() - new Vector2(580, 128);
		// zone stays -1 for a cell that is neither temple nor citadel, and for a citadel whose
		// zone index is outside 0 to 3. Otherwise index 0 to 3 maps to 2 to 5, so index 2 gives 4.
		int zone = -1;
		if (cell.Info.IsTemple)
		{
			zone = 1;
		}
		else if (cell.Info.IsCitadel)
		{
			switch (cell.Continent.GetZoneIndex(cell.SectionX, cell.SectionY))
			{
				case 0:
					zone = 2;
					break;
				case 1:
					zone = 3;
					break;
				case 2:
					zone = 4;
					break;
				case 3:
					zone = 5;
					break;
			}
		}
		BuildingRequest request = new BuildingRequest();
		AccountRequestBody body = new AccountRequestBody();
		body.SetCountLast(zone);
		request.WithRequest(body).SetDeferredHandler(new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(OnArmiesReceived));
	}
	protected override void _DisposeInternal()
	{
		ResourceHelper.DestroyAndClear(ref listView);
		ResourceHelper.DestroyAndClear(ref items);
		base._DisposeInternal();
	}
	private void OnItemClicked(ListEntryItem item)
	{
		// Rows without ItemInfo2 data or without a lord are ignored.
		ItemInfo2 info = item.Data as ItemInfo2;
		if (info != null && info.lordInfo != null)
		{
			LordProfileDialog.ShowInHostForLord(null, info.lordInfo);
		}
	}
	private void OnArmiesReceived(BuildingUpgradeCompletedTask response, ManagedSocket socket)
	{
		UIObject.GetChild(StringTable.igx(-474646068), StringTable.igx(-474639669)).SetActive(false);
		if (BaseResponse.SUCCESS(response) && response.Buildings != null)
		{
			// Because items is the list view's Data, appending here is what fills the list. A
			// failed response or null Buildings leaves it empty, but the child above is still
			// hidden.
			items.AddRange(response.Buildings);
		}
	}
}
