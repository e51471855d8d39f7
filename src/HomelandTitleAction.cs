/*
 * A map control that opens cell info for the selected cell, offered only when titles are enabled
 * and the cell is a homeland temple or citadel.
 */
using System;
using SH.GUI.Dialog;
using UnityEngine;
using Mineria.GUI;

public sealed class HomelandTitleAction : MapCellControl {
	public  HomelandTitleAction(
		GameObject owner,
		MapActionDialog dialog
	) : base( "controlTitle", owner, dialog ) {
	}

	protected override Boolean _CanActivate() {
		return GameSettings2.Current.EnableTitle && this.GetSelectedCell() != null && this.GetSelectedCell().IsHomeland && (this.GetSelectedCell().Info.IsTemple || this.GetSelectedCell().Info.IsCitadel);
	}

	protected override void _OnActivate() {
		CellInfoDialog.ShowCell( Player.Current, this.GetSelectedCell() );
	}

}
