// Stand-in for the Android expansion-file downloader: not running on Android, so there is no expansion path.
public static class GooglePlayDownloader
{
	public static bool RunningOnAndroid()
	{
		return false;
	}

	public static string GetExpansionFilePath()
	{
		return null;
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		return null;
	}

	public static void FetchOBB()
	{
	}
}
