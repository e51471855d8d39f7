/// <summary>
/// Binds a PlayerActionRequest to a CityOverviewResponse, passing request code 117 and a command
/// name to the base.
/// </summary>
public sealed class BuildingUpgradeTask : ServerRequest<PlayerActionRequest, CityOverviewResponse> {
	public BuildingUpgradeTask()
	:base(117, "GetAlliancePrefixCommand") {
	}
}
