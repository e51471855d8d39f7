/*
 * Map-cell action that is offered only for an army the current player owns on a continent that is
 * not the world map, and that opens a march dialog for that army as the host dialog's secondary
 * dialog.
 */
using UnityEngine;
using SH.GUI.Dialog;

public sealed class ArmyDetailsAction : MapCellControl {

	public ArmyDetailsAction(GameObject parent, MapActionDialog dialog)
		: base(StringTable.igx(-474631720), parent, dialog) {
	}


	protected override bool _CanActivate() {
		return GetSelectedCell() != null
			&& GetSelectedCell().Army != null
			&& GetSelectedCell().Army.IsOwnedBy(Player.Current)
			&& !GetSelectedCell().Continent.IsWorldMap;
	}


	protected override void _OnActivate() {
		if (GetSelectedCell().Army != null)
			dialog.SecondaryDialog = ArmyMarchDialog.Create(GetSelectedCell().Army, Player.Current, dialog.LightDismissLayer);
	}
}
