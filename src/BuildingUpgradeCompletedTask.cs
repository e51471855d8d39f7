/// <summary>
/// Adds nothing to CityOverviewResponse beyond its own type.
/// </summary>
public sealed class BuildingUpgradeCompletedTask : CityOverviewResponse {
	public BuildingUpgradeCompletedTask() {
	}

	/// <summary>
	/// Other names: the lord the reply names (B) and the reply's status code (0 without an error).
	/// </summary>
	[Singleton]
	public SH.Model.LordInfo fgz { get { return Lord; } }
	[Singleton]
	public int ifk { get { return StatusCode; } }
}
