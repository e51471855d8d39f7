/// <summary>
/// Names of the scenes that the code navigates to by constant.
/// </summary>
public static class Constants
{
	public const string SCENE_NAME_HOME = "Home_Scene";
	public const string SCENE_NAME_MAIN = "Home";
	public const string SCENE_NAME_IAP = "IAP_Scene";
	public const string SCENE_NAME_DB_SPY = "Spy_Scene";
}
