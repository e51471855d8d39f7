// Stand-in for the engine's SceneManager: no scene files; a load ends the objects not kept and makes the scene's blank root, which the host fills.
using System;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>The host's part: puts the scene's content (its script) on the scene's blank root, given the scene's name.</summary>
		public static Action<string, GameObject> Populate;

		/// <summary>The host's part: whether the build holds a scene of that name (Application.CanStreamedLevelBeLoaded).</summary>
		public static Predicate<string> InBuild;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static void LoadScene(string sceneName)
		{
			foreach (GameObject go in GameObject.s_scene.ToArray())
			{
				if (go.transform.parent == null && !go.m_kept)
				{
					Object.DestroyImmediate(go);
				}
			}
			GameObject root = new GameObject(sceneName);
			root.m_placeholder = true;
			Populate?.Invoke(sceneName, root);
			sceneLoaded?.Invoke(new Scene(sceneName), LoadSceneMode.Single);
		}
	}
}
