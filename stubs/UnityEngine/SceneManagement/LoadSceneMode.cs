// Stand-in for the engine's LoadSceneMode.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single
	}
}
