using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mineria.Network;
using SH.Scene;
using UnityEngine;
using Xunit;

/// <summary>
/// J45: the layout editor on the engine stand-ins. The test builds the scene's objects under the
/// names the scene looks up (no OverlayUI: GameViewHelper.SetRootObject reads a hidden string for
/// it). The player and the building table can't be set through their setters (hidden strings), so
/// the test puts them in place by their fields. Start stops at its default view (CityBase.Name's
/// setter), so views come in through the reply handler.
/// </summary>
[Collection("Engine")]
public class LayoutSceneTests : IDisposable
{
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

	readonly GameObject root = new GameObject("Layout");
	readonly CityBase city = new CityBase();
	readonly LayoutScene scene;
	readonly int rate = Application.targetFrameRate;

	public LayoutSceneTests()
	{
		Player player = (Player)RuntimeHelpers.GetUninitializedObject(typeof(Player));
		typeof(Player).GetField("mainCity", Any).SetValue(player, city);
		typeof(Player).GetField("current", Any).SetValue(null, player);
		var table = new FormationTable { Levels = new[] { new[] { new MapObjectData { NameKey = "hall" } } } };
		typeof(FormationTable).GetField("_current", Any).SetValue(null, table);

		// Bottom/Building comes before Bottom/Layout, whose Building button would be found first
		// otherwise.
		GameObject building = Path(root, "Bottom/Building");
		Label(building, "Name");
		Label(building, "Level");
		Label(building, "UpgradeReady");
		Path(building, "Level/Modify");
		Path(building, "UpgradeReady/Modify");
		Path(building, "Demolish");
		Label(Path(root, "Bottom/Range"), "Name");
		foreach (string button in new[] { "HUD/ScrollView/NewLayout", "HUD/ScrollView/Enlist", "HUD/ScrollView/Battle", "HUD/ScrollView/OK", "Bottom/Layout/Building" })
		{
			Path(root, button);
		}
		Label(root, "Bottom/Layout/Title");
		Label(root, "Bottom/Layout/Mode").transform.parent.gameObject.AddComponent<UISprite>();

		city.SelectedBuilding = (Building)RuntimeHelpers.GetUninitializedObject(typeof(Building));
		scene = root.AddComponent<LayoutScene>();
		EngineLoop.Step(0.1f);
	}

	public void Dispose()
	{
		UnityEngine.Object.DestroyImmediate(root);
		typeof(Player).GetField("current", Any).SetValue(null, null);
		typeof(FormationTable).GetField("_current", Any).SetValue(null, null);
		Mineria.GUI.SceneManager.RegisterCurrent(null);
		Application.targetFrameRate = rate;
	}

	internal static GameObject Path(GameObject parent, string path)
	{
		foreach (string name in path.Split('/'))
		{
			Transform child = parent.transform.Find(name);
			if (child == null)
			{
				child = new GameObject(name).transform;
				child.parent = parent.transform;
			}
			parent = child.gameObject;
		}
		return parent;
	}

	static UILabel Label(GameObject parent, string path)
	{
		return Path(parent, path + "/Label").AddComponent<UILabel>();
	}

	UILabel LabelOf(string path)
	{
		return root.GetChild<UILabel>(path);
	}

	static ItemRecord View(CityBase.CityState state)
	{
		return new ItemRecord { Reward = new CityBase { state = state } };
	}

	[Fact]
	public void StartClearsTheSelectionWiresTheHudAndHidesThePanels()
	{
		Assert.Null(city.SelectedBuilding);
		Assert.Equal("主城", LabelOf("Bottom/Layout/Title/Label").text);
		Assert.NotNull(root.GetEventListener("HUD/ScrollView/OK").onClick);
		Assert.NotNull(root.GetEventListener("Bottom/Layout/Mode").onClick);
		Assert.False(root.GetChild("Bottom/Building").activeSelf);
		Assert.False(root.GetChild("Bottom/Range").activeSelf);
	}

	[Fact]
	public void ALoadedViewIsShownInBattleModeAndItsSelectionFillsTheBuildingPanel()
	{
		// A failed reply adds nothing, so the unnamed view found for the title is the loaded one.
		ItemRecord ignored = View(CityBase.CityState.Layout);
		ItemRecord main = View(CityBase.CityState.Layout);
		MethodInfo loaded = typeof(LayoutScene).GetMethod("OnViewsLoaded", Any);
		loaded.Invoke(scene, new object[] { new ItemsResponse { Items = new[] { ignored }, Error = new ErrorMessage() }, null });
		loaded.Invoke(scene, new object[] { new ItemsResponse { Items = new[] { main } }, null });
		typeof(LayoutScene).GetMethod("ApplySelectedTitle", Any).Invoke(scene, null);

		Assert.Equal(CityBase.CityState.Layout, ignored.Reward.state);
		Assert.Equal(CityBase.CityState.Battle, main.Reward.state);
		Assert.True(root.GetChild("Bottom/Range").activeSelf);
		Assert.Equal("主城", LabelOf("Bottom/Range/Name/Label").text);
		Assert.Equal("IconLayout", root.GetChild<UISprite>("Bottom/Layout/Mode").spriteName);
		Assert.Equal("布局", LabelOf("Bottom/Layout/Mode/Label").text);

		// The mode button switches between layout and battle.
		root.GetEventListener("Bottom/Layout/Mode").onClick(null);
		Assert.Equal(CityBase.CityState.Layout, main.Reward.state);
		Assert.Equal("IconStartBattle", root.GetChild<UISprite>("Bottom/Layout/Mode").spriteName);
		Assert.Equal("战斗启动", LabelOf("Bottom/Layout/Mode/Label").text);

		// Selecting a building shows its type's name and level; demolishing it clears the selection
		// and hides the panel again.
		Building building = (Building)RuntimeHelpers.GetUninitializedObject(typeof(Building));
		building.Parent = main.Reward;
		main.Reward.SelectedBuilding = building;
		GameObject panel = root.GetChild("Bottom/Building");
		Assert.True(panel.activeSelf);
		Assert.Equal("hall", LabelOf("Bottom/Building/Name/Label").text);
		Assert.Equal("0", LabelOf("Bottom/Building/Level/Label").text);
		panel.GetEventListener("Demolish").onClick(null);
		Assert.Null(main.Reward.SelectedBuilding);
		Assert.False(panel.activeSelf);
	}
}
