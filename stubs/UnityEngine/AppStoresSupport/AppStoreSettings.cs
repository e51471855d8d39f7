// Stand-in for the engine's app store settings asset.
using UnityEngine;
using UnityEngine.Store;

namespace AppStoresSupport
{
	public class AppStoreSettings : ScriptableObject
	{
		public AppInfo getAppInfo()
		{
			return new AppInfo();
		}
	}
}
