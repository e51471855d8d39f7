/// <summary>
/// Subtype of CityOverviewResponse that adds no members; its constructor is empty.
/// </summary>
public sealed class BuildingUpgradeCompletedTask : CityOverviewResponse {
	public BuildingUpgradeCompletedTask() {
	}
}
