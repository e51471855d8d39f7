using Mineria.Network;
using SH.Model;
using System;

/// <summary>
/// This class represents the player sync response.
/// </summary>
public sealed class PlayerSyncResponse : BaseResponse
{
	/// <summary>
	/// Holds the main entry of the player.
	/// </summary>
	[StringKey("A")]
	public Guild Troops;

	/// <summary>
	/// Holds the entries of the player.
	/// </summary>
	[StringKey("B")]
	public Guild[] TroopGroups;

	/// <summary>
	/// Holds the player himself.
	/// </summary>
	[StringKey("C")]
	public Player Player;

	/// <summary>
	/// Holds the different players.
	/// </summary>
	[StringKey("D")]
	public Player[] Players;

	/// <summary>
	/// Holds the guild information of this player.
	/// </summary>
	[StringKey("E")]
	public GuildInfo Guild;

	/// <summary>
	/// Holds the rewards.
	/// </summary>
	[StringKey("F")]
	public ScreenPlaceholder Rewards;

	/// <summary>
	/// Holds the notice.
	/// </summary>
	[StringKey("G")]
	public StubRequest Notice;

	/// <summary>
	/// Holds a flag indicating whether a cooldown is active.
	/// </summary>
	[StringKey("H")]
	public bool HasCooldown;

	/// <summary>
	/// Holds the message.
	/// </summary>
	[StringKey("I")]
	public string Message;

	/// <summary>
	/// Holds the server time.
	/// </summary>
	[StringKey("J")]
	public DateTime ServerTime;

	/// <summary>
	/// Holds a flag indicating whether this is the final response.
	/// </summary>
	[StringKey("K")]
	public bool IsFinal;
}
