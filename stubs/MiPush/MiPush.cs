// Stand-in for the Xiaomi push SDK: no push service, so registering gives no id.
public static class MiPush
{
	public static void registerPush(string appId, string appKey)
	{
	}

	public static string getRegId()
	{
		return null;
	}
}
