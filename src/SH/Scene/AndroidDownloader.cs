/*
 * Startup scene on Android that waits for the main expansion file before loading the "Loader"
 * scene. It quits with an error dialog when not on Android or when no expansion path is found,
 * starts a fetch if the main file is missing, then polls every half second for it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Mineria.GUI;
using System.Collections;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace SH.Scene
{
public sealed class AndroidDownloader : BaseScene
{
	protected override void Start()
	{
		// Rescales the UI root for the current scene now, and the handler then repeats this on
		// each scene load until it is removed before loading Loader.
		OnSetNextScene();
		SceneManager.sceneLoaded += OnSetNextScene;
		
		if (!GooglePlayDownloader.RunningOnAndroid())
		{
			ErrorDialogHelper.ShowErrorAndQuit(Localization.Get("ANDROID_DOWNLOADER_TITLE"), Localization.Get("ANDROID_DOWNLOAD_OBB_ERROR"));
			return;
		}
		
		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		if (expPath == null)
		{
			ErrorDialogHelper.ShowErrorAndQuit(Localization.Get("ANDROID_DOWNLOADER_TITLE"), Localization.Get("ANDROID_DOWNLOAD_OBB_ERROR"));
		}
		else
		{
			string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			if (mainPath == null)
				GooglePlayDownloader.FetchOBB();
			
			StartCoroutine(WorkoutCoroutine(expPath));
		}
	}
	
	void OnSetNextScene(UnityEngine.SceneManagement.Scene newScene, LoadSceneMode mode)
	{
		OnSetNextScene();
	}
	
	void OnSetNextScene()
	{
		UIRoot uiroot = FindObjectOfType<UIRoot>();
		UIRootScale.UpdateUIRoot(uiroot, 1080, 1536, 1920);
	}

	IEnumerator WorkoutCoroutine(string expPath)
	{
		WaitForSeconds waitWorkout = new WaitForSeconds(0.5f);
		string mainPath = null;
		// The wait comes before the first check, so even a file already present is seen only after
		// half a second.
		while (mainPath == null)
		{
			yield return waitWorkout;
			mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
		}
		
		SceneManager.sceneLoaded -= OnSetNextScene;
		SceneManager.LoadScene("Loader");
	}
}
}
