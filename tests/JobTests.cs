using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Mineria.GUI;
using Mineria.Utils;
using SH.Controller;
using SH.GUI.Dialog;
using SH.Protocol;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs J27, J28, J33, J42, J43, J44 and the city commands' batch, up to the first hidden string of each.
/// The player, map and socket are put in place by their fields, as their setters and the socket's
/// constructor read hidden strings; the socket's queue then holds what the client sends.
/// </summary>
[Collection("Engine")]
public class JobTests
{
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

	static List<ManagedSocket.PendingRequest> Connect()
	{
		var socket = (ManagedSocket)RuntimeHelpers.GetUninitializedObject(typeof(ManagedSocket));
		var queue = new List<ManagedSocket.PendingRequest>();
		typeof(ManagedSocket).GetField("_messageQueue", Any).SetValue(socket, queue);
		typeof(ManagedSocket).GetField("_QueueSignal", Any).SetValue(socket, new ManualResetEvent(false));
		// A thread that is never started, so nothing leaves the queue.
		typeof(ManagedSocket).GetField("_messageThread", Any).SetValue(socket, new Thread(() => { }));
		typeof(ManagedSocket).GetField("_instance", Any).SetValue(null, socket);
		return queue;
	}

	// The blank prefab of that name with the children AnchoredPopupDialog lays out: the header's
	// title, the content background and the arrow.
	internal static GameObject AnchoredPopupPrefab(string name)
	{
		GameObject prefab = (GameObject)Resources.Load(name);
		GameObject header = new GameObject("header");
		header.transform.parent = prefab.transform;
		new GameObject("title").AddComponent<UILabel>().transform.parent = header.transform;
		new GameObject("bg_content").AddComponent<UIWidget>().transform.parent = prefab.transform;
		new GameObject("arrow").AddComponent<UISprite>().transform.parent = prefab.transform;
		return prefab;
	}

	static Player SignIn()
	{
		var player = (Player)RuntimeHelpers.GetUninitializedObject(typeof(Player));
		typeof(Player).GetField("current", Any).SetValue(null, player);
		return player;
	}

	static void Reset()
	{
		typeof(ManagedSocket).GetField("_instance", Any).SetValue(null, null);
		typeof(Player).GetField("current", Any).SetValue(null, null);
		typeof(WorldMap).GetField("_Current", Any).SetValue(null, null);
	}

	// City commands run in one frame go out after it as one request 100 carrying them in order.
	[Fact]
	public void CityCommandsOfOneFrameGoOutAsOneBatch()
	{
		List<ManagedSocket.PendingRequest> sent = Connect();
		DialogManager.Shutdown();
		int rate = Application.targetFrameRate;
		try
		{
			DateTime now = ServerClock.GetServerNow();
			UserBatchCommand.Execute(201, "build", now);
			UserBatchCommand.Execute(225, "repair", now);
			Assert.Empty(sent);
			for (int i = 0; i < 5; i++)
			{
				EngineLoop.Step(0.1f);
			}

			IItemHandler batch = Assert.Single(sent).Handler();
			Assert.Equal(100, batch.ActionCode);
			CommandBatchRequest.Command[] commands = ((CommandBatchRequest)batch.RequestData).Commands;
			Assert.Equal(new[] { 201, 225 }, Array.ConvertAll(commands, c => c.Type));
			Assert.Equal(new object[] { "build", "repair" }, Array.ConvertAll(commands, c => c.Data));
		}
		finally
		{
			DialogManager.Shutdown();
			Reset();
			Application.targetFrameRate = rate;
		}
	}

	// J33: the guild dialog's ranking tab asks for that guild's rankings (request 929) and shows a
	// placeholder row until they come; the rows' names are hidden strings.
	[Fact]
	public void GuildRankingTabAsksForTheGuildsRankings()
	{
		List<ManagedSocket.PendingRequest> sent = Connect();
		var root = new GameObject("UI Root");
		root.AddComponent<UIRoot>().manualHeight = 1536;
		// The tab's prefab with the list its code looks up, wired as a list view is.
		GameObject prefab = (GameObject)Resources.Load("GuildViewDialog");
		GameObject list = prefab;
		foreach (string name in new[] { "Group", "AbilitiesList" })
		{
			GameObject child = new GameObject(name);
			child.transform.parent = list.transform;
			list = child;
		}
		list.AddComponent<UIWidget>();
		var view = list.AddComponent<VirtualizedListView>();
		view.Panel = list.AddComponent<UIPanel>();
		view.Panel.baseClipRegion = new Vector4(0f, 0f, 640f, 480f);
		view.ScrollView = list.AddComponent<UIScrollView>();
		GameObject content = new GameObject("Content");
		content.transform.parent = list.transform;
		view.Container = content.AddComponent<UIWidget>();
		var dialog = new GuildDialog();
		typeof(GuildDialog).GetField("_data", Any).SetValue(dialog, new Guild { Id = "g7" });
		try
		{
			var tab = new GuildRankingControl(root, dialog);

			IItemHandler request = Assert.Single(sent).Handler();
			Assert.Equal(929, request.ActionCode);
			Assert.Equal("g7", ((ProfileUpdateRequest)request.RequestData).Build);
			Assert.Equal(new object[] { null }, tab.UIObject.GetChild<VirtualizedListView>("Group", "AbilitiesList").Data);
		}
		finally
		{
			Reset();
			UnityEngine.Object.DestroyImmediate(prefab, true);
			UnityEngine.Object.DestroyImmediate(root);
		}
	}

	// J27: a letter goes only to the name in the field: once the name is cleared, Send sends
	// nothing and stops at its notice, a hidden string.
	[Fact]
	public void LetterIsNotSentToARecipientWhoseNameWasCleared()
	{
		List<ManagedSocket.PendingRequest> sent = Connect();
		var root = new GameObject("UI Root");
		root.AddComponent<UIRoot>().manualHeight = 1280;
		typeof(GameViewHelper).GetField("_rootObject", Any).SetValue(null, root);
		GameObject prefab = (GameObject)Resources.Load("Dialog/NCMDDialog");
		LayoutSceneTests.Path(prefab, "Container/Top/Close");
		LayoutSceneTests.Path(prefab, "Container/Bottom/Button");
		LayoutSceneTests.Path(prefab, "Container/Bottom/ButtonClear");
		LayoutSceneTests.Path(prefab, "Container/Content/Bottom/TextCounter").AddComponent<UILabel>();
		LayoutSceneTests.Path(prefab, "Container/Content/Bottom/TextSign").AddComponent<UIInput>();
		LayoutSceneTests.Path(prefab, "Container/Content/Male").AddComponent<UIInput>();
		LayoutSceneTests.Path(prefab, "Container/Content/Male/Sprite").AddComponent<UISprite>().gameObject.AddComponent<AutoRotate>();
		LayoutSceneTests.Path(prefab, "Container/Content/Top/Male/TextMessage").AddComponent<UIInput>();
		LordMessageDialog dialog = null;
		try
		{
			dialog = LordMessageDialog.Create(new SH.Model.LordInfo { UserID = "p2", Name = "Ann" }, "Me", "Hello");
			UIInput name = dialog.DialogObject.GetChild<UIInput>("Container/Content/Male");
			name.value = "";
			UIEventListener.Get(name.gameObject).onSelect(name.gameObject, false);
			GameObject send = dialog.DialogObject.GetChild("Container/Bottom/ButtonClear");
			Record.Exception(() => UIEventListener.Get(send).onClick(send));

			Assert.Empty(sent);
		}
		finally
		{
			dialog?.CloseDialog();
			Reset();
			typeof(GameViewHelper).GetField("_rootObject", Any).SetValue(null, null);
			UnityEngine.Object.DestroyImmediate(prefab, true);
			UnityEngine.Object.DestroyImmediate(root);
		}
	}

	// J28: the guild popup, opened as the first commit opens its dialogs, with the arguments in
	// one array, gets them as its arguments: it keeps the guild and lays out its header.
	[Fact]
	public void GuildPopupGetsTheArgumentsOfItsArray()
	{
		var root = new GameObject("UI Root");
		root.AddComponent<UIRoot>().manualHeight = 1280;
		typeof(GameViewHelper).GetField("_rootObject", Any).SetValue(null, root);
		GameObject prefab = AnchoredPopupPrefab("PFB_MapGuildDialog");
		var guild = new SH.Model.GuildInfo { GuildID = "g7" };
		try
		{
			GuildDetailDialog popup = GuildDetailDialog.CreateGuildDialog(new Rect(100f, 200f, 50f, 50f), guild);

			Assert.Same(guild, typeof(GuildDetailDialog).GetField("a_Info", Any).GetValue(popup));
			Assert.Equal("CoAllianceDialogTitle", popup.GetMessage());
			popup.CloseDialog();
		}
		finally
		{
			typeof(GameViewHelper).GetField("_rootObject", Any).SetValue(null, null);
			UnityEngine.Object.DestroyImmediate(prefab, true);
			UnityEngine.Object.DestroyImmediate(root);
		}
	}

	// J42: the tutorial puts the main city 64 cells in from its faction's corner, 63 from the far
	// one; the cell id that follows is written through a hidden format.
	[Fact]
	public void TutorialPutsTheMainCityInItsFactionsCorner()
	{
		Player player = SignIn();
		player.Id = "t1-1";
		var city = new CityBase();
		typeof(Player).GetField("faction", Any).SetValue(player, 2);
		typeof(Player).GetField("mainCity", Any).SetValue(player, city);
		var tutorial = new Continent { Id = "t1", Layout = new LabelledFieldsRecord { FirstValue = 300, SecondValue = 200 } };
		typeof(WorldMap).GetField("_Current", Any).SetValue(null, new WorldMap { kingdomContinents = new[] { tutorial } });
		try
		{
			Assert.ThrowsAny<Exception>(TutorialDialog.PlaceMainCity);
			Assert.Equal((237L, 137L), (city.PosX, city.PosY));
		}
		finally
		{
			Reset();
		}
	}

	// J43: the support chat's unread count reaches the player's badge; a count that is not a number
	// leaves it as it was.
	[Fact]
	public void SupportChatUnreadCountReachesTheBadge()
	{
		// The badge counter's constructor watches the player's mail, reports and guild, so it is put in place.
		var counts = (NotificationCounter)RuntimeHelpers.GetUninitializedObject(typeof(NotificationCounter));
		typeof(Player).GetField("counts", Any).SetValue(SignIn(), counts);
		var go = new GameObject("HelpshiftListener");
		try
		{
			var listener = go.AddComponent<HelpshiftListener>();
			listener.didReceiveNotificationCount("3");
			listener.didReceiveInAppNotificationCount("x");
			Assert.Equal(3, counts.HelpCount);
		}
		finally
		{
			Reset();
			UnityEngine.Object.DestroyImmediate(go);
		}
	}

	// J44: the install attribution that the attribution SDK reports is kept for the tracking
	// events; an empty report keeps the earlier one.
	[Fact]
	public void InstallAttributionIsKeptForTheTrackingEvents()
	{
		var go = new GameObject("GameObjectName");
		try
		{
			var controller = go.AddComponent<AppsFlyerController>();
			controller.didReceiveConversionData("{\"media_source\":\"ads\"}");
			controller.didReceiveConversionData("");
			Assert.Equal("{\"media_source\":\"ads\"}", AppsFlyerController.AttributionData);
		}
		finally
		{
			PlayerPrefs.DeleteKey("com.mineria.sh.appsflyer.attribution");
			UnityEngine.Object.DestroyImmediate(go);
		}
	}

	// J44: the attribution SDK is configured and started with the app token, and its attribution
	// is checked 5 seconds later.
	[Fact]
	public void AttributionStartSchedulesItsAttributionCheck()
	{
		var go = new GameObject("AdjustController");
		List<object> actions = null;
		int rate = Application.targetFrameRate;
		try
		{
			var controller = go.AddComponent<AdjustController>();
			EngineLoop.Step(0.1f);
			object manager = typeof(UpdateManager).GetField("s_instance", Any).GetValue(null);
			actions = ((System.Collections.IList)typeof(UpdateManager).GetField("_rgActions", Any).GetValue(manager)).Cast<object>()
				.Where(a => ((Delegate)a.GetType().GetField("Callback").GetValue(a)).Target == (object)controller).ToList();
			Assert.Single(actions);
		}
		finally
		{
			actions?.ForEach(UpdateManager.CancelInvoke);
			UnityEngine.Object.DestroyImmediate(go);
			Application.targetFrameRate = rate;
		}
	}
}
