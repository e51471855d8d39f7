/// <summary>
/// Row kinds of the guild member list, kept in GuildMember.rank: 0 is a plain member row.
/// </summary>
public static class GuildMemberType
{
	/// <summary>
	/// The last row of a rank group.
	/// </summary>
	public const int Member = 1;

	/// <summary>
	/// The header of the leaders' group.
	/// </summary>
	public const int Apply = 2;

	/// <summary>
	/// The header of a rank group; its GuildRank names the rank.
	/// </summary>
	public const int Rank = 3;
}
