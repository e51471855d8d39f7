/// <summary>
/// The guild war panel's name for the dialog that marks a complex to conquer.
/// </summary>
public static class GuildConquerDialog
{
	public static GuildMarkDialog Open(Continent homeland)
	{
		return GuildMarkDialog.Create(homeland);
	}
}
