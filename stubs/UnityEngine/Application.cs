// Stand-in for the engine's Application: a desktop player whose data folders are under "appdata" in the working directory.
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static string persistentDataPath
		{
			get { return Folder("persistent"); }
		}

		public static string temporaryCachePath
		{
			get { return Folder("cache"); }
		}

		private static string Folder(string name)
		{
			return Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "appdata", name)).FullName;
		}

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>Whether the build holds a scene of that name, as the host says.</summary>
		public static bool CanStreamedLevelBeLoaded(string levelName)
		{
			return SceneManagement.SceneManager.InBuild != null && SceneManagement.SceneManager.InBuild(levelName);
		}

		/// <summary>No browser here: the URL is written to the log.</summary>
		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		/// <summary>Tells the scripts (OnApplicationQuit) and ends the frame loop.</summary>
		public static void Quit()
		{
			if (!EngineLoop.HasQuit)
			{
				EngineLoop.HasQuit = true;
				EngineLoop.Send("OnApplicationQuit", null);
			}
		}
	}
}
