using System;
using NGUI_Extensions;
using SH.GUI.Dialog;
using UnityEngine;
using Mineria.GUI;

public sealed class HomelandTitleAction : MapCellControl {
	public  HomelandTitleAction(
		GameObject owner,
		MapActionDialog dialog
	) : base( "controlTitle", owner, dialog ) {
	}

	protected override Boolean __nd4efc0acbe1f06ac0d942921() {
		// Only for a selected homeland cell that is a temple or citadel, and only while titles are
		// enabled.
		return GameSettings2.Current.EnableTitle && this.GetSelectedCell() != null && this.GetSelectedCell().IsHomeland && (this.GetSelectedCell().Info.IsTemple || this.GetSelectedCell().Info.IsCitadel);
	}

	protected override void __ne7dec4fef910144859dc5dde() {
		CellInfoDialog.ShowCell( Player.Current, this.GetSelectedCell() );
	}

}
