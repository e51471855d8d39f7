using System;
using UnityEngine.SceneManagement;

namespace Mineria.GUI
{
	/// <summary>
	/// Moves between the game's scenes and keeps the scene that runs now.
	/// </summary>
	public static class SceneManager
	{
		private static BaseScene _currentScene;
		private static string _loadingName;

		public static BaseScene CurrentScene
		{
			get { return _currentScene; }
		}

		public static event Action<Scene, LoadSceneMode> sceneLoaded
		{
			add { UnityEngine.SceneManagement.SceneManager.sceneLoaded += value; }
			remove { UnityEngine.SceneManagement.SceneManager.sceneLoaded -= value; }
		}

		/// <summary>
		/// Called by each scene when it starts, and with null when the application ends. The scene
		/// that starts shows the loading overlay that its navigation named, until it hides it.
		/// </summary>
		public static void RegisterCurrent(BaseScene scene)
		{
			_currentScene = scene;
			if (scene != null)
			{
				scene.ShowLoading(_loadingName);
				_loadingName = null;
			}
		}

		public static void NavigateTo(string sceneName)
		{
			NavigateTo(sceneName, null);
		}

		/// <summary>
		/// Loads sceneName, which shows the loading overlay loadingName while it loads. Where the
		/// build holds a scene named loadingName (the spy report, the purchase check), that scene
		/// loads instead, and leads on to sceneName by its own calls.
		/// </summary>
		public static void NavigateTo(string sceneName, string loadingName)
		{
			if (loadingName != null && UnityEngine.Application.CanStreamedLevelBeLoaded(loadingName))
			{
				sceneName = loadingName;
				loadingName = null;
			}
			_loadingName = loadingName;
			UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
		}
	}
}
