/// <summary>
/// Reads the status code of a lord name lookup: a lord is found when the lookup has no error, or
/// when it reports that the name is already taken.
/// </summary>
public static class aqt
{
	public static bool ifu(int status)
	{
		return status == 0;
	}

	public static bool ifv(int status)
	{
		return status == (int)ServerError.ERROR_USER_NAME_ALREADY_EXISTS;
	}

	/// <summary>
	/// A found lord shows as valid, anything else as invalid.
	/// </summary>
	public static InputStatusIndicator.IndicatorState ToMemberFilterType(this int status)
	{
		return ifu(status) || ifv(status) ? InputStatusIndicator.IndicatorState.Correct : InputStatusIndicator.IndicatorState.Error;
	}
}
