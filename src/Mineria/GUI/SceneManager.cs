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
		/// Called by each scene when it starts, and with null when the application ends.
		/// </summary>
		public static void RegisterCurrent(BaseScene scene)
		{
			_currentScene = scene;
		}

		public static void NavigateTo(string sceneName)
		{
			NavigateTo(sceneName, null);
		}

		/// <summary>
		/// The scene that runs now shows the loading overlay loadingName, if one is given, while
		/// sceneName loads.
		/// </summary>
		public static void NavigateTo(string sceneName, string loadingName)
		{
			if (_currentScene != null)
			{
				_currentScene.ShowLoading(loadingName);
			}
			UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
		}
	}
}
