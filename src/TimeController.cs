/// <summary>
/// Commands that come to ApplicationEvent.onGameCenterRequest.
/// </summary>
public static class TimeController
{
	public const string REINITIALIZE_COMMAND = "REINITIALIZE_COMMAND";
}
