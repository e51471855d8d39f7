#nullable disable

/// <summary>
/// Handles errors and returns the error code, request information
/// with the language selected for easy use by the UI and developers
/// </summary>
public sealed class ErrorCodes
{
    #region Info Return
    /// <summary>
    /// Gives the error code as an enum value that represents an error.
    /// </summary>
    /// <param name="type">a message to decode</param>
    /// <returns>Equivalent ServerError enum value of the current message</returns>
    public static ServerError ToResultCode(int type)
    {
        ServerError result = ServerError.ERROR_UNKNOWN;

        // Only codes from -2 up to 171 are cast; anything outside falls back to ERROR_UNKNOWN.
        if (-2 <= type && type < 172)
        {
            result = (ServerError)type;
        }
        return result;
    }

    /// <summary>
    /// returns the equivalent error string for the error code, or the value for
    /// a generic unknown error.
    /// </summary>
    /// <param name="error">The error to be decoded into a string.</param>
    /// <returns>The string for the error.</returns>
    public static string GetLocalizedError(ServerError error)
    {
        string errorStr = Localization.Get(error.ToString());
        // Localization.Get returning the key itself is treated as a missing translation, as is an
        // empty result.
        if (string.IsNullOrEmpty(errorStr)
            || errorStr == error.ToString())
        {
            //if no error string, use a generic error
            errorStr = Localization.Get(ServerError.ERROR_UNKNOWN.ToString());
        }
        return errorStr;
    }

    /// <summary>
    /// Returns a string when given an error message, or overrides it if needed.
    /// </summary>
    /// <param name="currentError">The error message to be turned into a string.</param>
    /// <returns>The string for the error.</returns>
    public static string GetErrorMessage(Mineria.Network.ErrorMessage currentError)
    {
        ServerError parsedError = ToResultCode(currentError.Id);
        // The server message is offered as {0}, so a localized template can embed it.
        string errorStr = string.Format(
            Localization.Get(parsedError.ToString()), currentError.Message);

        // Falls back to the raw server message when there is no translation or the id was remapped
        // to ERROR_UNKNOWN.
        if (string.IsNullOrEmpty(errorStr)
            || errorStr == parsedError.ToString()
            || currentError.Id != (int)parsedError)
        {
            errorStr = currentError.Message;
        }
        // An empty server message still ends on the generic unknown-error text, so the result is
        // never empty from here.
        if (string.IsNullOrEmpty(errorStr))
        {
            errorStr = Localization.Get(ServerError.ERROR_UNKNOWN.ToString());
        }
        return errorStr;
    }
    #endregion
}
