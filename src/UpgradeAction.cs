/*
 * A building control that opens the research layout for its source building, offered only for a
 * type-10 building that is not upgrading while the resolved city is in standby.
 */
using System;
using Mineria.Utils;
using UnityEngine;

public sealed class UpgradeAction : ClickableControl {
	public  UpgradeAction(
		GameObject     owner,
		BuildingDialog dialog
	) : base( "production_level_smith", owner, dialog ) {
	}

	protected override Boolean CanActivate() {
		return this.GetSourceData() != null && this.GetSourceData().BuildingType == 10 && !this.GetSourceData().IsUpgrading && this.ResolveTarget().state == CityBase.CityState.State_StandBy;
	}

	protected override void OnActivated() {
		ResearchLayoutDialog.ShowForData( this.GetSourceData() );
	}

}
