/*
 * Map action offered when the selected cell is type 16 on the world map. It looks up the continent
 * named by the cell's CityID. If the player is not subscribed to it or has no grid for it, a
 * blocking dialog is shown while a request is sent, and SubscribeState's callback closes the
 * blocker, stores the returned grid, subscribes and opens the territory dialog. Otherwise the
 * territory dialog opens at once.
 */
using UnityEngine;

using Mineria.Utils;

using SH.Model;
using SH.GUI.Dialog;

public sealed partial class MapActionScoutOther : MapCellControl
{
	public MapActionScoutOther(GameObject uiObject, MapActionDialog dialog) : base("POITitleText_subscribeAndViewSector", uiObject, dialog)
	{}

	protected override bool _CanActivate()
	{
		return GetSelectedCell() != null && GetSelectedCell().Type == 16 && GetSelectedCell().Continent.IsWorldMap;
	}

	protected override void _OnActivate()
	{
		// The conditions of _CanActivate are checked again before acting.
		if(GetSelectedCell().Continent.IsWorldMap && GetSelectedCell().Type == 16)
		{
			CityState tState	= new CityState();
			tState.Owner		= this;
			tState.City			= WorldMap.Current.FindContinent(GetSelectedCell().CityID);
			// An unknown continent makes activation do nothing.
			if(tState.City != null)
			{
				if(tState.City.NotificationSubscribed == false || tState.City.MapGrid == null)
				{
					SubscribeState tSubscribe	= new SubscribeState();
					tSubscribe.State			= tState;
					tSubscribe.Blocker			= BlockingDialog.CreateBlockingDialog();
					// tSubscribe carries the blocking dialog and the city to the request callback
					// OnSubscribeResponse.
					new AllianceRequest().WithRequest(new LordInfoRequest() { PlayerName = tState.City.Id }).SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(tSubscribe.OnSubscribeResponse));
				}
				else
					TerritoryDialog.ShowFor(tState.City, null);
			}
		}
	}

	private sealed partial class SubscribeState
	{
		internal BlockingDialog Blocker;
		internal CityState State;

		/// <summary>
		/// Keeps the loaded grid, subscribes to the continent's updates and opens its territory.
		/// </summary>
		internal void OnSubscribeResponse(MapCellResponse2 response, ManagedSocket socket)
		{
			// The blocker is closed before the success check so it goes away on failure too; a
			// failed response does nothing else.
			Blocker.CloseDialog();
			if (Mineria.Network.BaseResponse.SUCCESS(response))
			{
				// A grid that is already present is kept rather than replaced.
				if (State.City.MapGrid == null)
				{
					State.City.MapGrid = response.Resources;
				}
				State.City.Subscribe();
				TerritoryDialog.ShowFor(State.City, null);
			}
		}
	}

	private sealed class CityState
	{
		internal Continent City;
		internal MapActionScoutOther Owner;
	}
	
}
