/// <summary>
/// Feature check whose parameterless IsEnabled always returns false.
/// </summary>
public sealed class FeatureFlags
{
	public static bool IsEnabled()
	{
		return false;
	}
}
