// Stand-in for the AppsFlyer attribution SDK: records nothing and loads no conversion data.
using System.Collections.Generic;

public static class AppsFlyer
{
	public static void setAppID(string appId)
	{
	}

	public static void setCustomerUserID(string userId)
	{
	}

	public static void setImeiData(string imei)
	{
	}

	public static void setAndroidIdData(string androidId)
	{
	}

	public static void init(string devKey)
	{
	}

	/// <summary>
	/// No conversion data comes, so neither callback is ever sent to the named object.
	/// </summary>
	public static void loadConversionData(string callbackName, string errorCallbackName, string objectName)
	{
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
	}
}
