/// <summary>
/// Build-time service keys. The attribution token is not part of the sources, so it is null and
/// attribution does not start.
/// </summary>
public static class SystemConstants
{
	public const string APP_ADJUST = null;
}
