// Stand-in for the engine's app store service: it initializes, but login fails.
namespace UnityEngine.Store
{
	public static class StoreService
	{
		public static void Initialize(AppInfo appInfo, ILoginListener listener)
		{
			listener.OnInitialized();
		}

		public static void Login(ILoginListener listener)
		{
			listener.OnLoginFailed("No app store on this device");
		}
	}
}
