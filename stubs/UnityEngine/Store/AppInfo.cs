// Stand-in for the engine's app store app info.
namespace UnityEngine.Store
{
	public class AppInfo
	{
	}
}
