using UnityEngine;

/// <summary>
/// Server settings.
/// </summary>
public sealed class ServerSettings
{
	public ServerSettings()
	{
	}

	/// <summary>
	/// This mutable static holds the current server value. Every Build* method formats its URL from
	/// it, so change it before building any URL.
	/// </summary>
	static string MiniHelpDeskSessionTypeValue = "FRIEND_REQUEST_AGUILD";

	/// <summary>
	/// Gets the server url.
	/// </summary>
	/// <returns>The server url.</returns>
	public static string GetServerUrl()
	{
		return MiniHelpDeskSessionTypeValue;
	}

	/// <summary>
	/// Sets the server url.
	/// </summary>
	/// <param name="session">Server url.</param>
	public static void SetServerUrl(string session)
	{
		MiniHelpDeskSessionTypeValue = session;
	}

	public static string LoadSavedServer()
	{
		// A value saved earlier in PlayerPrefs wins. The in-memory value is only the fallback.
		return PlayerPrefs.GetString(StringTable.igx(-474690895), GetServerUrl());
	}

	public static void SaveServer(string session)
	{
		PlayerPrefs.SetString(StringTable.igx(-474690895), session);
	}

	/// <summary>
	/// Builds the login url.
	/// </summary>
	/// <returns>The login url.</returns>
	public static string BuildLoginUrl()
	{
		return string.Format(StringTable.igx(-474690927), GetServerUrl());
	}

	/// <summary>
	/// Builds the account url.
	/// </summary>
	/// <returns>The account url.</returns>
	public static string BuildAccountUrl()
	{
		// This uses the same format key as BuildLoginUrl, so the two methods currently return
		// identical strings.
		return string.Format(StringTable.igx(-474690927), GetServerUrl());
	}

	/// <summary>
	/// Builds the login url with the in-game suffix.
	/// </summary>
	/// <returns>The url.</returns>
	public static string BuildLoginUrlWithSuffix()
	{
		// The query-string fragment is appended as it stands, so the base format must already
		// contain a query.
		return BuildLoginUrl() + "&isIngame=1";
	}

	/// <summary>
	/// Builds the account url with the in-game suffix.
	/// </summary>
	/// <returns>The url.</returns>
	public static string BuildAccountUrlWithSuffix()
	{
		return BuildAccountUrl() + "&isIngame=1";
	}

	/// <summary>
	/// Builds the download url.
	/// </summary>
	/// <returns>The download url.</returns>
	public static string BuildDownloadUrl()
	{
		return string.Format(StringTable.igx(-474690704), GetServerUrl());
	}

	/// <summary>
	/// Builds the support url.
	/// </summary>
	/// <returns>The support url.</returns>
	public static string BuildSupportUrl()
	{
		return string.Format(StringTable.igx(-474690729), GetServerUrl());
	}
}
