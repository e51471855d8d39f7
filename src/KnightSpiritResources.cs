/// <summary>
/// Names of shared sprites and text keys.
/// </summary>
public static class KnightSpiritResources
{
	public const string None = "";
	public const string Confirm = "Confirm";
	public const string Cancel = "Cancel";
	public const string SelectNormal = "SelectNormal";
	public const string EyeShow = "EyeShow";
	public const string EyeHide = "EyeHide";
	public const string Archive = "Archive";
	public const string Circle = "Circle";
	public const string DialogBox = "DialogBox";
	public const string DialogueNormal = "DialogueNormal";
	public const string Garrison = "Garrison";
	public const string UserProfile = "UserProfile";
}
