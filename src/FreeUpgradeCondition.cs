/// <summary>
/// Offers a free building upgrade from the timer prefab; activating it applies the upgrade at
/// server time, then resets the controller if it is still live.
/// </summary>
public sealed class FreeUpgradeCondition : ClickableControl {
	public FreeUpgradeCondition(UnityEngine.GameObject parent, BuildingDialog dialog)
	:base("PREFAB_BUILDING_TIMER", parent, dialog) {
	}
	protected override bool CanActivate(){
		return this.GetSourceData()!=null&&this.GetSourceData().IsFreeUpgradeAvailable&&this.GetSourceData().State==0L&&this.ResolveTarget().state==default(CityBase.CityState);
	}
	protected override void OnActivated(){
		this.GetSourceData().FreeUpgrade(ServerClock.GetServerNow());
		if(this.controller!=null&&!this.controller.IsDisposed) {
			this.controller.Reset();
		}
	}
}
