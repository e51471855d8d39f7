/*
 * Decides whether the view action on the selected map cell is available and what activating it
 * does. Temples qualify when owned by a guild member of the current player, kingdoms always
 * qualify, and other cells qualify only when they hold the current player's army and it is not
 * marching. Activation refuses cells under attack, opens the resource scene for temples and
 * armies, and centres the main scene on a kingdom's continent. When that continent's MapGrid is
 * null, a request is sent first behind a blocking dialog.
 */
using SH;
using SH.Model;
using SH.Scene;
using UnityEngine;

public sealed class MapTileActionButton : MapCellControl
{
	public MapTileActionButton(GameObject button, SH.GUI.Dialog.MapActionDialog dialog) : base("view", button, dialog) {
	}

	protected override bool _CanActivate()
	{
		var result = false;
		if (GetSelectedCell() != null)
		{
			switch (GetSelectedCell().Type)
			{
			case SH.Model.MapCell.MAP_CELL_TYPE_TEMPLE:
				result = GetSelectedCell().IsOwnedByGuildMember(Player.Current);
				break;
			case SH.Model.MapCell.MAP_CELL_TYPE_KINGDOM:
				result = true;
				break;
			default:
				result = GetSelectedCell().Army != null && GetSelectedCell().Army.IsOwnedBy(Player.Current) && !GetSelectedCell().Army.IsMarching;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// This relies on a selected cell existing, as _CanActivate checks; the cell is used here
	/// without a null test.
	/// </summary>
	protected override void _OnActivate()
	{
		var entry = GetSelectedCell();
		if (!entry.IsUnderAttack)
		{
			switch (entry.Type)
			{
			case SH.Model.MapCell.MAP_CELL_TYPE_TEMPLE:
				ResourceScene.OpenForGuildMember(entry);
				break;
			case SH.Model.MapCell.MAP_CELL_TYPE_KINGDOM:
				// Only kingdom cells on the world map do anything; a missing continent is ignored.
				if(entry.Continent.IsWorldMap)
				{
					var cityEntry = WorldMap.Current.FindContinent(entry.CityID);
					if(cityEntry != null)
					{
						if(cityEntry.MapGrid == null)
						{
							// Focusing waits for the response and then for the blocking session to
							// complete.
							var session = BlockingDialog.CreateBlockingDialog();
							new AllianceRequest().WithRequest(new LordInfoRequest{ PlayerName = cityEntry.Id })
								.SetDeferredHandler((r, h) => 
								{
									session.OnComplete(() =>
									{
										// Integer division picks the middle tile; a 100 by 80
										// continent gives (50, 40).
										MainScene.FocusTileAt(cityEntry, new Vector2(cityEntry.ContinentWidth / 2, cityEntry.ContinentHeight / 2));		
									});
								});
						} else {
							MainScene.FocusTileAt(cityEntry, new Vector2(cityEntry.ContinentWidth / 2, cityEntry.ContinentHeight / 2));	
						}
					}
				}
				break;
			default:
				// The army is looked up by continent and coordinates; when none is found, nothing
				// opens.
				var army = Player.Current.Report.GetArmy(entry.Continent.Id, entry.X, entry.Y, true);
				if (army != null) {
					ResourceScene.Open(entry, army);
				}
				break;
			}
		} else {
			MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_SOURCE_UNDER_ATTACK);
		}
	}
}
