/*
 * Attack behavior whose target counts as in range only if it is upgrading, healing, or working as
 * a type-10 building.
 */
using System;

public sealed class OccupiedUnitControl : AttackBehavior {
	public  OccupiedUnitControl(
		CityBase city,
		Building source,
		Building target,
		Boolean  flag
	) : base( city, source, target, 1, flag ) {
	}

	protected override bool IsTargetInRange() {
		return this.CurrentTarget2 != null && ( this.CurrentTarget2.IsUpgrading || this.CurrentTarget2.IsHealing || this.CurrentTarget2.IsWorking && this.CurrentTarget2.BuildingType == 10L );
	}

}
