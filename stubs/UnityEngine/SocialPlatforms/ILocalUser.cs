// Stand-in for the engine's social platform local user (the namespace is named by a using in src/; nothing signs in).
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
	}
}
