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
	/// <summary>
	/// Other names (guessed from FriendGiftList's use): the gift the reply carries (I) and its
	/// armies (H).
	/// </summary>
	[Singleton]
	public GiftOffer fu { get { return Research; } }
	[Singleton]
	public SH.Model.Army[] fs { get { return Armies; } }
}
