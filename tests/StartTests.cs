using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mineria.GUI;
using Mineria.HumanInput;
using SH.Scene;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class StartTests
{
	/// <summary>
	/// The Home scene as the engine starts it, with a player signed in and an empty map and
	/// settings in place, since loading them from storage needs hidden keys. Its start runs up to
	/// GameViewHelper.SetRootObject, the first line that needs a hidden string.
	/// </summary>
	[Fact]
	public void HomeSceneRegistersItselfAndSetsUpIdleDetection()
	{
		var player = (Player)RuntimeHelpers.GetUninitializedObject(typeof(Player));
		player.Id = "k1-1";
		var settings = (GameSettings2)RuntimeHelpers.GetUninitializedObject(typeof(GameSettings2));
		settings.IdleThresholdSeconds = 120f;
		FieldInfo currentPlayer = typeof(Player).GetField("current", BindingFlags.NonPublic | BindingFlags.Static);
		FieldInfo currentMap = typeof(WorldMap).GetField("_Current", BindingFlags.NonPublic | BindingFlags.Static);
		FieldInfo currentSettings = typeof(GameSettings2).GetField("current", BindingFlags.NonPublic | BindingFlags.Static);
		currentPlayer.SetValue(null, player);
		currentMap.SetValue(null, new WorldMap { kingdomContinents = new Continent[0] });
		currentSettings.SetValue(null, settings);
		int sleep = Screen.sleepTimeout;
		int rate = Application.targetFrameRate;
		var root = new GameObject("Home");
		try
		{
			TouchGestureListener.IdleCallback = null;
			var scene = root.AddComponent<HomeScene>();
			EngineLoop.Step(0.1f);

			Assert.Same(scene, SceneManager.CurrentScene);
			Assert.True(TouchGestureListener.ManualIdleDetection);
			Assert.Equal(120f, TouchGestureListener.IdleThreshold);
		}
		finally
		{
			Object.DestroyImmediate(root);
			currentPlayer.SetValue(null, null);
			currentMap.SetValue(null, null);
			currentSettings.SetValue(null, null);
			SceneManager.RegisterCurrent(null);
			TouchGestureListener.IdleCallback = null;
			TouchGestureListener.ManualIdleDetection = false;
			Screen.sleepTimeout = sleep;
			Application.targetFrameRate = rate;
			Object.DestroyImmediate(GameObject.Find("AudioManager"));
		}
	}

	/// <summary>
	/// The game-data reply sets the tables it carries. Of the five that only it carries, ProfileInfo
	/// alone is kept without a storage key; the other four save under hidden keys.
	/// </summary>
	[Fact]
	public void GameDataReplySetsTheProfileTable()
	{
		var profile = new ProfileInfo { Flags = 1 };
		bool? loaded = null;
		var controller = new StartupController();
		controller.AddStateListener(value => loaded = value);
		try
		{
			typeof(StartupController).GetMethod("_OnGameDataLoaded", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(controller, new object[] { new FullSyncResponse { Buildings = profile }, null });
			Assert.True(loaded);
			Assert.Same(profile, ProfileInfo.Current);
		}
		finally
		{
			ProfileInfo.Current = null;
		}
	}

	/// <summary>
	/// J39: in the hour before a kingdom's maintenance the notice counts down to its start, as
	/// MaintenanceDialog does, not to its end.
	/// </summary>
	[Fact]
	public void MaintenanceNoticeCountsDownToTheStart()
	{
		var player = (Player)RuntimeHelpers.GetUninitializedObject(typeof(Player));
		player.Id = "k1-1";
		System.DateTime now = ServerClock.GetServerNow();
		var catalog = new CatalogData { Entries = new[] { new MaintenanceInfo { name = "k1", igl = now.AddMinutes(30), igm = now.AddDays(3) } } };
		FieldInfo currentPlayer = typeof(Player).GetField("current", BindingFlags.NonPublic | BindingFlags.Static);
		FieldInfo currentMap = typeof(WorldMap).GetField("_Current", BindingFlags.NonPublic | BindingFlags.Static);
		FieldInfo currentCatalog = typeof(CatalogData).GetField("current", BindingFlags.NonPublic | BindingFlags.Static);
		currentPlayer.SetValue(null, player);
		currentMap.SetValue(null, new WorldMap { kingdomContinents = new[] { new Continent { Id = "k1", IsEnabled = true } } });
		currentCatalog.SetValue(null, catalog);
		var board = new GameObject("Maintenance");
		UILabel countdown = new GameObject("Countdown").AddComponent<UILabel>();
		countdown.transform.parent = board.transform;
		var notice = new MaintenanceNotice(board);
		try
		{
			notice.OnUpdate();
			Assert.True(board.activeSelf);
			Assert.Equal(TextHelper.FormatDuration(System.TimeSpan.FromSeconds(1790)), countdown.text);
		}
		finally
		{
			notice.Dispose();
			currentPlayer.SetValue(null, null);
			currentMap.SetValue(null, null);
			currentCatalog.SetValue(null, null);
			Object.DestroyImmediate(board);
		}
	}

	/// <summary>
	/// NavigateTo's second name: the incoming scene shows it as its loading overlay until its
	/// FinishLoading, unless the build holds a scene of that name, which then loads instead.
	/// </summary>
	[Fact]
	public void NavigationShowsTheOverlayOnTheIncomingSceneOrLoadsTheLoadingScene()
	{
		var build = new Dictionary<string, System.Type> { { "Layout", typeof(LayoutScene) }, { Constants.SCENE_NAME_DB_SPY, typeof(SpyScene) } };
		UnityEngine.SceneManagement.SceneManager.InBuild = build.ContainsKey;
		UnityEngine.SceneManagement.SceneManager.Populate = (name, root) => root.AddComponent(build[name]);
		int rate = Application.targetFrameRate;
		try
		{
			SceneManager.NavigateTo("Layout", "Move");
			EngineLoop.Step(0.1f);
			var layout = Assert.IsType<LayoutScene>(SceneManager.CurrentScene);
			Assert.True(layout.IsLoadingVisible);
			layout.FinishLoading();
			Assert.False(layout.IsLoadingVisible);

			SceneManager.NavigateTo(Constants.SCENE_NAME_MAIN, Constants.SCENE_NAME_DB_SPY);
			EngineLoop.Step(0.1f);
			Assert.False(Assert.IsType<SpyScene>(SceneManager.CurrentScene).IsLoadingVisible);
			Object.DestroyImmediate(SceneManager.CurrentScene.gameObject);
		}
		finally
		{
			UnityEngine.SceneManagement.SceneManager.InBuild = null;
			UnityEngine.SceneManagement.SceneManager.Populate = null;
			SceneManager.RegisterCurrent(null);
			Application.targetFrameRate = rate;
		}
	}
}
