/// <summary>
/// Reads the status code of a lord name lookup: a lord is found when the lookup has no error, or
/// when it reports that the name is already taken.
/// </summary>
public static class LordLookupStatus
{
	public static bool IsSuccess(int status)
	{
		return status == 0;
	}

	public static bool IsNameTaken(int status)
	{
		return status == (int)ServerError.ERROR_USER_NAME_ALREADY_EXISTS;
	}

	/// <summary>
	/// A found lord shows as valid, anything else as invalid.
	/// </summary>
	public static InputStatusIndicator.IndicatorState ToIndicatorState(this int status)
	{
		return IsSuccess(status) || IsNameTaken(status) ? InputStatusIndicator.IndicatorState.Correct : InputStatusIndicator.IndicatorState.Error;
	}
}
