// Stand-in for the engine's social platform local user (the namespace is named by a using in src/; nothing signs in).
namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
	}
}
