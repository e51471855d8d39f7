/// <summary>
/// One projectile entry of the formation config: its prefab, kind, flight arc, speed and the pause
/// after it explodes.
/// </summary>
public sealed class ServerConfigRecord
{
	public string AmmoPrefab;

	/// <summary>
	/// 1 flies in an arc, 2 shakes the camera on impact.
	/// </summary>
	public int AmmoType;

	/// <summary>
	/// Arc height as a share of the distance.
	/// </summary>
	public float HeightRatio;

	/// <summary>
	/// Speed in tiles per second; 0 or less hits after the fixed delay only.
	/// </summary>
	public int Rank;

	/// <summary>
	/// Milliseconds.
	/// </summary>
	public int ExplodePause;
}
