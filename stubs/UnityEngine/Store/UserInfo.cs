// Stand-in for the engine's app store user info (no user ever logs in here).
namespace UnityEngine.Store
{
	public class UserInfo
	{
	}
}
