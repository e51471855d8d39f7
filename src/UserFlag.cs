/// <summary>
/// Bits of Player.UserFlag.
/// </summary>
public enum UserFlag
{
	/// <summary>The player has answered the rating prompt (the bit the review reward also sets).</summary>
	HaveRated = 512
}
