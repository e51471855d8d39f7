/// <summary>
/// The ranks a rank-group header of the guild member list stands for, lowest first.
/// </summary>
public static class GuildRank
{
	public const int Staff = 0;
	public const int Secretary = 1;
	public const int Vice = 2;
	public const int Master = 3;
}
