using Mineria.Network;

/// <summary>
/// Login response.
/// </summary>
public sealed class LoginResponse : BaseResponse
{
	/// <summary>
	/// Player
	/// </summary>
	[StringKey("A")]
	public Player Player;

	/// <summary>
	/// Success
	/// </summary>
	[StringKey("B")]
	public bool Success;

	/// <summary>
	/// Result
	/// </summary>
	[StringKey("C")]
	public ShopOffers Result;

	/// <summary>
	/// Message
	/// </summary>
	[StringKey("D")]
	public string Message;

	/// <summary>
	/// Rewards
	/// </summary>
	[StringKey("E")]
	public ExportableRecord[] Rewards;

}
