/// <summary>
/// Build-time service keys. The attribution token is not part of the sources, so it holds a
/// placeholder, as the attribution event tokens do.
/// </summary>
public static class SystemConstants
{
	public const string APP_ADJUST = "<ADJUST_APP_TOKEN>";
}
