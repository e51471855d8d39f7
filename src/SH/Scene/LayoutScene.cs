/*
 * Runs a layout editor over a list of city views. The list starts with one default unnamed view,
 * and the views from a player-data request are added after it. One view is current at a time.
 * SetCurrentView tears down the old ViewBuilder, moves the property-change subscription to the new
 * city, builds a new ViewBuilder and refreshes the header, title and mode button. The title choice
 * dialog and the view select dialog both write a name into titleLabel and call ApplySelectedTitle,
 * which finds the view through FindView. Nested dialogs edit the current city's troops and
 * resources, and ProductionPanel edits the selected building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using SH.GUI.Control;
using SH.Model;

namespace SH.Scene {
	public sealed partial class LayoutScene : BaseScene, UIDialog.IFullScreenEffect, ILoadingProgress {
		/// <summary>
		/// ViewRoot, ViewCamera and GridOverlay are handed to each ViewBuilder made in
		/// SetCurrentView.
		/// </summary>
		public GameObject ViewRoot;
		public GameObject ViewCamera;
		public Material GridOverlay;

		private ItemRecord currentView;
		/// <summary>
		/// Index 0 holds the default unnamed view after Start; FindView may insert another default
		/// view at index 0.
		/// </summary>
		private List<ItemRecord> views;

		private ViewBuilder viewBuilder;
		private ProductionPanel productionPanel;
		private HeaderPanel headerPanel;
		private UILabel titleLabel;

		private SH.GUI.Control.FullScreenEffect fullScreenEffect;

		public LayoutScene() {
		}

		protected ItemRecord GetCurrentView() {
			return this.currentView;
		}
		protected void SetCurrentView(ItemRecord view) {
			// The panels are cleared before the old builder is destroyed, so neither keeps showing
			// the previous city.
			this.productionPanel.SetBuilding(null);
			this.headerPanel.SetCity(null);

			ResourceHelper.DestroyAndClear<ViewBuilder>(ref this.viewBuilder);

			// The handler moves from the old city to the new one; without this, the old city's
			// selection changes would still drive productionPanel.
			if (this.currentView != null) {
				this.currentView.Reward.PropertyChanged -= this.OnCityPropertyChanged;
			}
			this.currentView = view;

			if (this.currentView != null) {
				this.currentView.Reward.PropertyChanged += this.OnCityPropertyChanged;

				// The scene is passed as loading progress only while the loading overlay is
				// visible; with null, BuildView skips its progress step.
				this.viewBuilder = new ViewBuilder(ViewRoot, ViewCamera, this.currentView, GridOverlay, (this.IsLoadingVisible ? this : null));
				this.headerPanel.SetCity(this.currentView.Reward);
			}

			// Skipped during disposal, which calls this with null.
			if (!_isDisposed) {
				this.UpdateTitle();
				this.UpdateModeButton();
			}
		}

		public void FinishLoading() {
			this.HideLoading();
		}

		/// <summary>
		/// Looks up the LoadingBar on every access; with no bar the getter returns 0 and the setter
		/// does nothing.
		/// </summary>
		public float Progress {
			get {
				LoadingBar bar = this.GetComponentInChildren<LoadingBar>();
				return bar != null ? bar.Progress : 0f;
			}
			set {
				LoadingBar bar = this.GetComponentInChildren<LoadingBar>();
				if (bar != null) {
					bar.Progress = value;
				}
			}
		}
		public float Target {
			get {
				LoadingBar bar = this.GetComponentInChildren<LoadingBar>();
				return bar != null ? bar.Target : 0f;
			}
			set {
				LoadingBar bar = this.GetComponentInChildren<LoadingBar>();
				if (bar != null) {
					bar.Target = value;
				}
			}
		}

		/// <summary>
		/// Forwards to the FullScreenEffect found in Start.
		/// </summary>
		public UIDialog.FullScreenEffect Effect {
			get { return this.fullScreenEffect.Effect; }
			set { this.fullScreenEffect.Effect = value; }
		}

		protected override void Start() {
			base.Start();
			fullScreenEffect = FindObjectOfType<SH.GUI.Control.FullScreenEffect>();

			this.views = new List<ItemRecord>();

			GameViewHelper.SetRootObject(this.FindChildByName("OverlayUI"));

			Player.Current.MainCity.SelectedBuilding = null;

			this.GetEventListener("HUD/ScrollView/NewLayout").onClick = this.OnAddBuildingClick;
			this.GetEventListener("HUD/ScrollView/Enlist").onClick = this.OnEnlistClick;
			this.GetEventListener("HUD/ScrollView/Battle").onClick = this.OnBattleClick;
			this.GetEventListener("HUD/ScrollView/OK").onClick = this.OnOkClick;
			this.GetEventListener("Bottom/Layout/Title").onClick = this.OnTitleClick;
			this.GetEventListener("Bottom/Layout/Building").onClick = this.OnBuildingClick;
			this.GetEventListener("Bottom/Layout/Mode").onClick = this.OnModeClick;

			this.titleLabel = this.GetChild<UILabel>("Bottom/Layout/Title", "Label");
			// The default title stands for any view whose city has no name.
			this.titleLabel.text = "主城";

			this.productionPanel = new ProductionPanel(this.GetChild("Bottom/Building"));
			this.productionPanel.SetBuilding(null);

			this.headerPanel = new HeaderPanel(this.GetChild("Bottom/Range"));
			this.headerPanel.SetCity(null);

			// Added before the server views arrive, so it stays at index 0 unless FindView inserts
			// another.
			this.views.Add(this.CreateDefaultView());

			// The reply comes back asynchronously to OnViewsLoaded, which appends the loaded
			// views.
			new MailboxRequest().WithRequest(new PlayerDataRequest()).SetDeferredHandler(this.OnViewsLoaded);

			UpdateManager.BeginCoroutine(InitialLoad());
		}
		private System.Collections.IEnumerator InitialLoad() {
			// The first view is built one frame after Start instead of inside it.
			yield return null;

			this.SetCurrentView(this.views[0]);
		}

		protected override void _DisposeInternal() {
			this.SetCurrentView(null);

			ResourceHelper.DestroyAndClear<ViewBuilder>(ref this.viewBuilder);
			ResourceHelper.DestroyAndClear<ProductionPanel>(ref this.productionPanel);

			base._DisposeInternal();
		}

		/// <summary>
		/// A null Name marks the default view; Size comes from the config's ChatHistoryLimit, so
		/// GameSettings2.Current must be loaded.
		/// </summary>
		private ItemRecord CreateDefaultView() {
			return new ItemRecord() {
				Reward = new CityBase() {
					Name = null,
					Size = GameSettings2.Current.ChatHistoryLimit,
					Background = 0
				}
			};
		}
		private void UpdateTitle() {
			if (this.GetCurrentView() != null) {
				this.titleLabel.text = string.IsNullOrEmpty(this.GetCurrentView().Reward.Name) ? "主城" : this.GetCurrentView().Reward.Name;
			}
		}
		private void OnCityPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// Only a SelectedBuilding change updates the production panel.
			PropertyNameCollection propertyNames = new PropertyNameCollection(e);
			if (propertyNames.Contains("SelectedBuilding")) {
				this.productionPanel.SetBuilding(this.GetCurrentView().Reward.SelectedBuilding);
			}
		}
		/// <summary>
		/// States other than Layout and Battle leave the button as it is.
		/// </summary>
		private void UpdateModeButton() {
			switch (this.GetCurrentView().Reward.state) {
				case CityBase.CityState.Layout:
					this.GetChild<UISprite>("Bottom/Layout/Mode").spriteName = "IconStartBattle";
					this.GetChild<UILabel>("Bottom/Layout/Mode", "Label").text = "战斗启动";
					break;
				case CityBase.CityState.Battle:
					this.GetChild<UISprite>("Bottom/Layout/Mode").spriteName = "IconLayout";
					this.GetChild<UILabel>("Bottom/Layout/Mode", "Label").text = "布局";
					break;
			}
		}
		/// <summary>
		/// Toggles between Layout and Battle; any other state stays unchanged, but the button is
		/// still refreshed.
		/// </summary>
		private void OnModeClick(GameObject sender) {
			switch (GetCurrentView().Reward.state) {
				case CityBase.CityState.Layout:
					GetCurrentView().Reward.state = CityBase.CityState.Battle;
					break;
				case CityBase.CityState.Battle:
					GetCurrentView().Reward.state = CityBase.CityState.Layout;
					break;
			}
			UpdateModeButton();
		}
		private void OnAddBuildingClick(GameObject sender) {
			System.DateTime now = ServerClock.GetServerNow();
			// The new building takes its id from the server time in ticks, starts at type 0 and
			// level 1, and has its upgrade already finished.
			Building building = new Building {
				BuildingId = now.Ticks,
				BuildingType = 0,
				State = 1,
				Level = 1,
				UpgradeReady = now,
				LastHarvest = now,
				Parent = GetCurrentView().Reward
			};

			building.Health = building.Info.Footprint.Health;

			Vector2 center = ScreenGeometry.GetScreenCenterGrid(Camera.main);
			// Places the building at the grid cell under the screen centre, with the coordinates
			// truncated to int, then caps the resources at their storage.
			GetCurrentView().Reward.TryPlaceBuilding(building, (int)center.x, (int)center.y);
			this.ClampResources();
		}
		private void OnTitleClick(GameObject sender) {
			NameListData data = new NameListData();
			data.owner = this;
			data.names = new List<string>();
			for (int i = 0; i < this.views.Count; i++) {
				if (string.IsNullOrEmpty(this.views[i].Reward.Name)) {
					data.names.Add("主城");
					continue;
				}
				data.names.Add(this.views[i].Reward.Name);
			}
			// The preselected index is where the current title sits in the list. Unnamed views all
			// show the default title, so IndexOf picks the first of them.
			ChoiceDialog dialog = ChoiceDialog.Show("地图", data.names.ToArray(), 600, 120, data.names.IndexOf(this.titleLabel.text));
			dialog.OnDialogClosed += data.OnNameSelected;
		}
		private void OnEnlistClick(GameObject sender) {
			TroopDialog.ShowTroopDialog(this.GetCurrentView().Reward);
		}
		private void OnBuildingClick(GameObject sender) {
			ResourceDialog.ShowResourceDialog(this.GetCurrentView().Reward);
		}
		private void OnBattleClick(GameObject sender) {
			ViewSelectDialog.ShowViewSelectDialog(this);
		}
		private void OnOkClick(GameObject sender) {
			SceneManager.NavigateTo("Home", "Move");
		}
		/// <summary>
		/// A null or empty name matches the first unnamed view, and any other name needs an exact
		/// match. If no unnamed view exists, a new default view is inserted at index 0. A non-empty
		/// name with no match returns null; for example, with views [default, "A"], FindView("B")
		/// gives null.
		/// </summary>
		private ItemRecord FindView(string name) {
			ItemRecord result = null;
			for (int i = 0; i < this.views.Count; i++) {
				if (string.IsNullOrEmpty(name)) {
					if (string.IsNullOrEmpty(this.views[i].Reward.Name)) {
						result = this.views[i];
						break;
					}
				} else if (name == this.views[i].Reward.Name) {
					result = this.views[i];
					break;
				}
			}
			if (result == null && string.IsNullOrEmpty(name)) {
				result = this.CreateDefaultView();
				this.views.Insert(0, result);
			}
			return result;
		}
		/// <summary>
		/// For the default title, switches to the unnamed view unless the current view is already
		/// unnamed. For any other title, switches only when it differs from the current city's
		/// name.
		/// </summary>
		private void ApplySelectedTitle() {
			if (this.titleLabel.text == "主城") {
				if (this.GetCurrentView() == null || !string.IsNullOrEmpty(this.GetCurrentView().Reward.Name)) {
					this.SetCurrentView(this.FindView(null));
				}
			} else if (this.GetCurrentView() == null || this.titleLabel.text != this.GetCurrentView().Reward.Name) {
				this.SetCurrentView(this.FindView(this.titleLabel.text));
			}
		}
		private void ClampResources() {
			if (this.GetCurrentView() != null) {
				// Each resource is capped at its storage; for example, Gold 1500 with GoldStorage
				// 1000 becomes 1000.
				this.GetCurrentView().Reward.Crystal = Math.Min(this.GetCurrentView().Reward.Crystal, this.GetCurrentView().Reward.CrystalStorage);
				this.GetCurrentView().Reward.Mithril = Math.Min(this.GetCurrentView().Reward.Mithril, this.GetCurrentView().Reward.MithrilStorage);
				this.GetCurrentView().Reward.Gold = Math.Min(this.GetCurrentView().Reward.Gold, this.GetCurrentView().Reward.GoldStorage);
			}
		}
		private void OnViewsLoaded(ItemsResponse response, ManagedSocket socket) {
			// Loaded views are appended only on success and while the scene is alive, and the
			// title is refreshed afterwards.
			if (BaseResponse.SUCCESS(response) && !this._isDisposed) {
				foreach (ItemRecord view in response.Items) {
					this.views.Add(view);
				}
				this.UpdateTitle();
			}
		}

		private sealed partial class TroopDialog : KeyValueListDialog {
			public TroopDialog() {
			}

			public static TroopDialog ShowTroopDialog(CityBase city) {
				TroopDialogData data = new TroopDialogData();
				data.data = city;
				data.troopNames = new Dictionary<string, string>();
				data.troopLevels = new Dictionary<int, int>();
				// Every troop type in LevelTable2 is listed first with amount "0" and level 1,
				// keyed by the name of its first level.
				for (int i = 0; i < LevelTable2.Current.Levels.Length; i++) {
					data.troopNames.Add(LevelTable2.Current.Levels[i][0].Name, "0");
					data.troopLevels.Add(i, 1);
				}
				foreach (Troop troop in data.data.troops) {
					// The key comes from Player.Current.GetTile, so the city's amount replaces the
					// seeded entry only when that name equals the table name for the type.
					data.troopNames[Player.Current.GetTile(troop.Type, 0).Name] = troop.Amount.ToString();
					// Stored levels below 1 are raised to 1.
					data.troopLevels[troop.Type] = Math.Max(1, troop.Level);
				}
				TroopDialog dialog = UIDialog.CreateDialog<TroopDialog>(GameViewHelper.GetRootObject(), "KeyValueListDialog", data.troopNames);
				dialog.OnDialogClosed += data.OnTroopDialogClosed;
				return dialog;
			}

			private sealed partial class TroopDialogData {
				internal CityBase data;
				internal Dictionary<string, string> troopNames;
				internal Dictionary<int, int> troopLevels;

				public TroopDialogData() {
				}

				internal void OnTroopDialogClosed(UIDialog dialog) {
					// The dialog wrote the edited amounts back into troopNames; types left at 0 are
					// dropped and each kept type gets the level it had.
					this.data.troops.Clear();
					// For example, with three types and amounts "5", "0" and "2", the list is
					// rebuilt with troops of type 0 and type 2.
					for (int i = 0; i < LevelTable2.Current.Levels.Length; i++) {
						long amount = long.Parse(this.troopNames[LevelTable2.Current.Levels[i][0].Name]);
						if (amount > 0) {
							this.data.troops.Add(new Troop() { Type = i, Amount = amount, Level = this.troopLevels[i] });
						}
					}
				}
			}
		}

		private sealed partial class NameListData {
			internal List<string> names;
			internal LayoutScene owner;

			public NameListData() {
			}

			internal void OnNameSelected(UIDialog dialog) {
				// The index points into names, built in view order, but ApplySelectedTitle
				// resolves by name, so views with the same name resolve to the first match.
				this.owner.titleLabel.text = this.names[((ChoiceDialog)dialog).GetSelectedIndex()];
				this.owner.ApplySelectedTitle();
			}
		}

		private sealed partial class ProductionPanel : DisposableObject {
			private GameObject panel;
			private UILabel nameLabel;
			private UILabel levelLabel;
			private UILabel upgradeReadyLabel;
			private string[] formationNames;

			private Building building;

			public ProductionPanel(GameObject root) {
				panel = root;
				nameLabel = panel.GetChild<UILabel>("Name", "Label");
				levelLabel = panel.GetChild<UILabel>("Level", "Label");
				upgradeReadyLabel = panel.GetChild<UILabel>("UpgradeReady", "Label");
				panel.GetEventListener("Demolish")
					.onClick = this.OnDemolishClick;
				panel.GetChild("Level", "Modify").GetEventListener()
					.onClick = this.OnLevelModifyClick;
				panel.GetChild("UpgradeReady", "Modify").GetEventListener()
					.onClick = this.OnUpgradeReadyModifyClick;
				// Holds the first entry's Name for each row of FormationTable, indexed by building
				// type.
				formationNames = new string[FormationTable.Current.Levels.Length];
				for (int i = 0; i < FormationTable.Current.Levels.Length; i++) {
					formationNames[i] = FormationTable.Current.Levels[i][0].Name;
				}
			}

			protected override void _DisposeInternal() {
				this.SetBuilding(null);
			}

			public void SetBuilding(Building building) {
				// The panel shows only while a building is selected.
				this.building = building;
				panel.SetActive(building != null);
				if (building != null) {
					// BuildingType is used directly as an index into formationNames.
					nameLabel.text = formationNames[building.BuildingType];
					levelLabel.text = building.Level.ToString();
					upgradeReadyLabel.text = building.UpgradeReady.ToString();
				}
			}

			private void OnDemolishClick(GameObject sender) {
				// Clearing the selection detaches the panel through the scene's property handler.
				Building demolished = this.building;
				demolished.Parent.SelectedBuilding = null;
				demolished.Parent.buildings.Remove(demolished);
			}
			private void OnLevelModifyClick(GameObject sender) {
				// Steps to the next level, and from the top level back to 1.
				this.building.Level = this.building.Level % this.building.MaxLevel + 1;
				this.SetBuilding(this.building);
			}
			private void OnUpgradeReadyModifyClick(GameObject sender) {
				// Toggles between finished and upgrading for the next level's build time.
				System.DateTime now = ServerClock.GetServerNow();
				// An upgrade still running finishes now; otherwise a new one ends
				// NextLevelInfo.Sprite.Tokens seconds from now.
				this.building.UpgradeReady = this.building.UpgradeReady > now ? now : now.AddSeconds(this.building.NextLevelInfo.Sprite.Tokens);
				this.SetBuilding(this.building);
			}
		}

		private sealed partial class ViewSelectDialog : KeyValueListDialog {
			public ViewSelectDialog() {
			}

			public static ViewSelectDialog ShowViewSelectDialog(LayoutScene scene) {
				// The typed name selects the view the same way a title choice does.
				Dictionary<string, string> values = new Dictionary<string, string>();
				values.Add("地图", scene.titleLabel.text);
				ViewSelectDialog dialog = UIDialog.CreateDialog<ViewSelectDialog>(GameViewHelper.GetRootObject(), "KeyValueListDialog", values);
				dialog.OnDialogClosed += delegate(UIDialog sender) {
					// Reads the value from the same dictionary the dialog edited, after it has
					// closed.
					scene.titleLabel.text = values["地图"];
					scene.ApplySelectedTitle();
				};
				return dialog;
			}
		}

		private sealed partial class HeaderPanel : DisposableObject {
			private GameObject panel;
			private UILabel nameLabel;
			private CityBase city;

			public HeaderPanel(GameObject root) {
				panel = root;
				nameLabel = panel.GetChild<UILabel>("Name", "Label");
			}

			protected override void _DisposeInternal() {
				this.SetCity(null);
			}

			/// <summary>
			/// A null city hides the panel; an unnamed city shows the default title.
			/// </summary>
			public void SetCity(CityBase city) {
				this.city = city;
				panel.SetActive(city != null);
				if (city != null) {
					nameLabel.text = string.IsNullOrEmpty(city.Name) ? "主城" : city.Name;
				}
			}
		}

		private sealed partial class ViewBuilder : DisposableObject {
			private CityCameraController cameraController;
			private BuildingDragController dragController;
			private ModelVariant model;
			private CityObjectsController cityObjects;
			private GridHighlight gridHighlight;

			public ViewBuilder(GameObject root, GameObject cameraRoot, ItemRecord view, Material gridMaterial, ILoadingProgress progress) {
				// Opening a view puts its city into Battle state, so the mode button shows the
				// layout action right after a switch. The parts are then built in a coroutine and
				// stay null until it runs.
				view.Reward.state = CityBase.CityState.Battle;
				UpdateManager.BeginCoroutine(BuildView(root, cameraRoot, view, gridMaterial, progress));
			}

			protected override void _DisposeInternal() {
				this.cityObjects.GetCity().UnregisterLayoutChanged(new EventHandler(this.OnGridChanged));
				ResourceHelper.DestroyAndClear<GridHighlight>(ref this.gridHighlight);
				ResourceHelper.DestroyAndClear<CityObjectsController>(ref this.cityObjects);
				ResourceHelper.DestroyAndClear<BuildingDragController>(ref this.dragController);
				ResourceHelper.DestroyAndClear<CityCameraController>(ref this.cameraController);
				ResourceHelper.DestroyAndClear<ModelVariant>(ref this.model);
			}

			private System.Collections.IEnumerator BuildView(GameObject root, GameObject cameraRoot, ItemRecord view, Material gridMaterial, ILoadingProgress progress) {
				if (progress != null) {
					// Sets 30% and yields one frame so the loading bar can draw before the heavy
					// build.
					progress.Progress = 0.3f;
					yield return null;
				}
				foreach (Building building in view.Reward.buildings) {
					// Every building's health is reset to its footprint's value.
					building.Health = building.Info.Footprint.Health;
				}
				this.model = new ModelVariant(root, view.Reward.Background);
				// The camera controller gets Size / 90; for example, Size 180 gives 2.
				this.cameraController = new CityCameraController(cameraRoot, cameraRoot.GetChild<Camera>("RaycastCamera"), this.model.GetInstance(), view.Reward.Size / 90f);
				this.dragController = new BuildingDragController(view.Reward, cameraRoot.GetChild<Camera>("RaycastCamera"));
				this.cityObjects = new CityObjectsController(view.Reward, null, root, progress, null);
				// Registered so that OnGridChanged can redraw the grid; _DisposeInternal
				// unregisters the same method.
				this.cityObjects.GetCity().RegisterLayoutChanged(new EventHandler(this.OnGridChanged));
				this.gridHighlight = new GridHighlight(root.transform, gridMaterial);
				this.gridHighlight.SetTileSize(ScreenGeometry.tileSize);
				this.gridHighlight.SetMiddleAlpha(0.2f);
				this.gridHighlight.SetActive(true);
				// Moves the grid 5 units toward the camera so it draws in front of
				// the terrain, and shifts it by half a tile so cell borders line up with tile
				// edges.
				this.gridHighlight.GetHighlightObject().transform.localPosition += -Camera.main.transform.forward * 5f - new Vector3(ScreenGeometry.tileSize / 2f, 0f, ScreenGeometry.tileSize / 2f);
				// Gives the grid its starting data; later layout changes update it through
				// OnGridChanged.
				this.gridHighlight.SetGridData(this.cityObjects.GetCity().GridWithBorder);
			}

			private void OnGridChanged(object sender, EventArgs e) {
				this.gridHighlight.SetGridData(this.cityObjects.GetCity().GridWithBorder);
			}
		}

		private sealed partial class ResourceDialog : KeyValueListDialog {
			public ResourceDialog() {
			}

			public static ResourceDialog ShowResourceDialog(CityBase city) {
				// The dialog edits these values as strings, keyed by their display labels, and the
				// close handler parses them back.
				Dictionary<string, string> values = new Dictionary<string, string>();
				values.Add("水晶", city.Crystal.ToString());
				values.Add("秘银", city.Mithril.ToString());
				values.Add("金币", city.Gold.ToString());
				ResourceDialog dialog = UIDialog.CreateDialog<ResourceDialog>(GameViewHelper.GetRootObject(), "KeyValueListDialog", values);
				dialog.OnDialogClosed += delegate(UIDialog sender) {
					// Edited amounts are capped at storage, as after placing a building.
					city.Crystal = Math.Min(long.Parse(values["水晶"]), city.CrystalStorage);
					city.Mithril = Math.Min(long.Parse(values["秘银"]), city.MithrilStorage);
					city.Gold = Math.Min(long.Parse(values["金币"]), city.GoldStorage);
				};
				return dialog;
			}
		}
	}
}
