/// <summary>
/// Names of the guild properties whose change reloads a guild list.
/// </summary>
public static class PlayerGuild
{
	public const string iCURRENT_GUILDINFO = "MemberCount";
	public const string iCURRENT_GUILDREQUESTS = "ApplicantCount";
}
