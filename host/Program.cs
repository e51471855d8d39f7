// The engine's part of starting the program: the persistent objects, the Home scene with its
// script, the scene names mapped to the scene scripts, the frame loop for a bounded time, and the
// application's end.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	/// <summary>
	/// The script that each scene holds. Names are looked up when the scene loads, so a script
	/// still left out of the build is reported instead of stopping the start.
	/// </summary>
	private static readonly Dictionary<string, string> Scenes = new Dictionary<string, string>
	{
		{ Constants.SCENE_NAME_HOME, "SH.Scene.HomeScene" },
		{ "Layout", "SH.Scene.LayoutScene" },
		{ Constants.SCENE_NAME_MAIN, "SH.Scene.MainScene" },
		{ "Main_Scene", "SH.Scene.SplashScene" },
		{ "ReplayScene", "SH.Scene.ReplayScene" },
		{ "ResourceScene", "SH.Scene.ResourceScene" },
		{ Constants.SCENE_NAME_DB_SPY, "SH.Scene.SpyScene" },
		{ Constants.SCENE_NAME_IAP, "SH.Scene.WP8IAPScene" },
	};

	/// <summary>
	/// The scripts that the first scene keeps for the whole run.
	/// </summary>
	private static readonly string[] Persistent =
	{
		"Mineria.Utils.UpdateManager", "SH.Controller.ApplicationEvent", "Mineria.HumanInput.TouchGestureListener",
		"SH.Controller.AdjustController", "SH.Controller.AppsFlyerController", "SH.Controller.HelpshiftListener", "Mineria.GUI.AtlasSwitcher",
	};

	public static int Main(string[] args)
	{
		double seconds = args.Length > 0 ? double.Parse(args[0]) : 10;
		SceneManager.InBuild = Scenes.ContainsKey;
		SceneManager.Populate = (name, root) =>
		{
			string script;
			if (Scenes.TryGetValue(name, out script))
			{
				AddScript(root, script);
			}
			else
			{
				UnityEngine.Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
			}
		};

		GameObject loader = new GameObject("Loader");
		UnityEngine.Object.DontDestroyOnLoad(loader);
		foreach (string script in Persistent)
		{
			AddScript(loader, script);
		}
		SceneManager.LoadScene(Constants.SCENE_NAME_HOME);

		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		while (clock.Elapsed.TotalSeconds < seconds && !EngineLoop.HasQuit)
		{
			Thread.Sleep(33);
			double now = clock.Elapsed.TotalSeconds;
			EngineLoop.Step((float)(now - last));
			last = now;
		}
		Console.WriteLine("Host: stopped after {0:0.0} s, {1} frames", clock.Elapsed.TotalSeconds, Time.frameCount);
		// The engine ends the application: the scripts get OnApplicationQuit, then the process ends,
		// whatever threads still run.
		Application.Quit();
		Environment.Exit(0);
		return 0;
	}

	private static void AddScript(GameObject target, string typeName)
	{
		Type type = typeof(Constants).Assembly.GetType(typeName);
		if (type == null)
		{
			UnityEngine.Debug.LogError("The script " + typeName + " is not in the build");
			return;
		}
		target.AddComponent(type);
	}
}
