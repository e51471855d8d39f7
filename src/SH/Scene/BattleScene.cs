/*
 * Runs one battle for an army attacking a map cell. Enter stores the cell, army and battle
 * response in static fields and navigates to the scene; Start copies them into instance fields,
 * clears the statics and starts the Run coroutine. Run loads unit assets while driving the loading
 * bar, builds the engine, views and controllers, sends the opening building and troop commands,
 * then starts the engine. While it runs, commands and unit changes feed server messages, with a
 * full loss-and-loot snapshot whenever more than BATTLE_SNAPSHOT_INTERVAL seconds have passed
 * since the last one. When the field view reports the end, EndBattle picks the outcome, stops the
 * engine, submits the final snapshot and opens the result dialogs.
 */
namespace SH.Scene {
	#region Usings
		using System.Collections;	
		using System.Collections.Generic;	
		using UnityEngine;
		using Mineria.GUI;
		using Mineria.Network;
		using Mineria.Utils;
		using Mineria.Audio;
		using Mineria.Data;
		using SH.Model;
		using SH.GUI.Control;
		using SH.View;
	using System;	
	#endregion
	public sealed partial class BattleScene : BaseScene, UIDialog.IFullScreenEffect, ILoadingProgress {
		/// <summary>
		/// Must run before the scene's Start, which reads these three statics once and then nulls
		/// them; without it, the reads of d in Start throw NullReferenceException.
		/// </summary>
		public static void Enter (MapCell cell, Army army, ArmyBattleResponse effect) {
			BattleScene.sContestCell = cell;
			BattleScene.sContestArmy = army;
			BattleScene.sContestEffect = effect;
			SceneManager.NavigateTo(StringTable.Get(-474689869), StringTable.Get(-474674447));
		}
		
		/// <summary>
		/// Seconds of UTC wall-clock time since mLastReportTime after which the next command or
		/// unit change also carries a full snapshot from MakeNotifyChange.
		/// </summary>
		public const float BATTLE_SNAPSHOT_INTERVAL = 5f;
		public GameObject CameraController;
		public LineRenderer TouchTracker;
		public Material CityGridOverlay;
		private static MapCell sContestCell;
		private static Army sContestArmy;
		private static ArmyBattleResponse sContestEffect;
		/// <summary>
		/// Defender city built by Run into the engine: its Size is the grid width and height, and
		/// its buildings and troops become the opening commands.
		/// </summary>
		private CityBase Data;
		private MapCell mCell;
		private Army mArmy;
		private int mMaxUnits;
		private int[] mInitTroops;
		private int[] mHeroInfo;
		private LevelTable2 mPlayerLevels;
		private LevelTable2 mEnemyLevels;
		private FormationTable mPlayerFormations;
		private FormationTable mEnemyFormations;
		private int mMaxRage;
		private int mRageAdd;
		private float mRageAddInterval;
		private int[] mRageReward;
		private int mRageRewardExt;
		private BattleReport mReport;
		private BlockingDialog mBlockingDialog;
		private LordInfoDialog2 mInfoDialog;
		private SpriteHolder mSpriteHolder;
		private IBattleContext mBattle;
		private List<Troop> mPartyTroops;
		private List<Troop> mEnemyTroops;
		/// <summary>
		/// Base units with loot that the engine removed; MakeNotifyChange still needs them to count
		/// their damage and loot after they leave the team list.
		/// </summary>
		private List<IArmyUnit> mTriggeredBuilding;
		private CityCameraController mFieldControl;
		private TroopDeployController mDeployControl;
		private FullScreenEffect mEffect;
		private HonorTracker mLootPackage;
		private GameObject mInfoPanel;
		private GameObject mPersonalInfo;
		private GameObject mEnemyInfo;
		private GameObject mUseItem;
		private GameObject mPvPQuit;
		private Camera mCamera;
		private bool mInitialized;
		private bool mUnitDeployed;
		private ModelVariant mStage;
		private BattleFieldView mFieldView;
		private TroopListControl mTroopList;
		/// <summary>
		/// UTC time of the last full snapshot; only MakeNotifyChange moves it forward.
		/// </summary>
		private DateTime mLastReportTime;
		public UIDialog.FullScreenEffect Effect {
			// mEffect is found in Start, so this property throws NullReferenceException if used
			// before then.
			get { return this.mEffect.Effect; }
			set { this.mEffect.Effect = value; }
		}
		public void FinishLoading () {
			this.HideLoading();
		}
		public float Progress {
			get {
				// The LoadingBar is looked up on every access; with none present, reads return 0
				// and writes are dropped.
				var loading = base.GetComponentInChildren<LoadingBar>();
				if (loading != null) {
					return loading.Progress;
				}
				else {
					return 0f;
				}
			}
			set {
				var loading = base.GetComponentInChildren<LoadingBar>();
				if (loading != null) {
					loading.Progress = value;
				}
			}
		}
		public float Target {
			get {
				var loading = base.GetComponentInChildren<LoadingBar>();
				if (loading != null) {
					return loading.Target;
				}
				else {
					return 0f;
				}
			}
			set {
				var loading = base.GetComponentInChildren<LoadingBar>();
				if (loading != null) {
					loading.Target = value;
				}
			}
		}
		protected override void Start () {
			base.Start();
			AudioManager.PlayMusic(StringTable.Get(-474689869));
			mEffect = FindObjectOfType<FullScreenEffect>();
			mCell = sContestCell;
			mArmy = sContestArmy;
			var d = sContestEffect;
			// Clearing the statics means each Enter call feeds exactly one scene.
			sContestCell = null;
			sContestArmy = null;
			sContestEffect = null;
			GameViewHelper.SetRootObject(this.FindChildByName(StringTable.Get(-474689908)));
			Progress = 0f;
			Target = 0.3f;

			// Each battle parameter is taken from the response field as it stands; the engine
			// constructor in Run receives them in this order.
			Data = d.HeroData;
			mInitTroops = d.TroopCounts;
			mHeroInfo = d.WoundedCounts;
			mPlayerFormations = d.LootResources;
			mPlayerLevels = d.LootData;
			mEnemyFormations = d.BonusResources;
			mEnemyLevels = d.BonusLoot;
			mMaxUnits = d.TravelTime;
			mMaxRage = d.ReturnTime;
			mRageAdd = d.MarchId;
			mRageAddInterval = d.MoraleBonus;
			mRageReward = d.ReinforcementCounts;
			mRageRewardExt = d.Status;

			this.StartCoroutine(Run());
		}
		/// <summary>
		/// Views, controllers and the engine are destroyed before the stage model and sprite
		/// holder; the static explosion, effect and ammo pools are then cleared so nothing carries
		/// into the next scene.
		/// </summary>
		protected override void _DisposeInternal () {
			ResourceHelper.DestroyAndClear(ref mInfoDialog);
			ResourceHelper.DestroyAndClear(ref mBlockingDialog);
			ResourceHelper.DestroyAndClear(ref mLootPackage);
			ResourceHelper.DestroyAndClear(ref mTroopList);
			ResourceHelper.DestroyAndClear(ref mFieldControl);
			ResourceHelper.DestroyAndClear(ref mDeployControl);
			ResourceHelper.DestroyAndClear(ref mFieldView);
			ResourceHelper.DestroyAndClear(ref mBattle);
			ResourceHelper.DestroyAndClear(ref mStage);
			ResourceHelper.DestroyAndClear(ref mSpriteHolder);
			ExplosionView.ClearExplosionMap();
			EffectSpawner.ClearActiveEffects();
			AmmoEmitter.AmmoPool.ClearPool();
			base._DisposeInternal();
		}
		/// <summary>
		/// Loading bar moves through 0.2, 0.3 and 0.8 to 1; the asset routine is handed 0.8 as its
		/// end point, and control yields to the frame loop between stages.
		/// </summary>
		private System.Collections.IEnumerator Run () {
			var scope = new LoadBattleScope();
			scope.parent = this;
			this.Progress = 0.2f;
			this.Target = 0.3f;
			yield return null;

			var loadingRoot = this.FindChildByName(StringTable.Get(-474627968));
			// The player's lookup pairs the player's level table with the starting troop counts,
			// and the enemy's pairs its table with mHeroInfo; both serve unit data by type and
			// level.
			scope.playerLookup = new LevelLookup(this.mPlayerLevels, this.mInitTroops);
			ITileProvider enemyLookup = new LevelLookup(this.mEnemyLevels, this.mHeroInfo);
			IPlayerResources gridState = new ArmyViewModel(this.mArmy, scope.playerLookup);
			this.mCamera = this.CameraController.GetChild<Camera>(StringTable.Get(-474627877));
			this.mBattle = new BattleEngine(this.Data.Size, this.Data.Size, this.mMaxUnits, gridState, Formation.Current,
				scope.playerLookup, this.mPlayerFormations, enemyLookup, this.mEnemyFormations,
				this.mMaxRage, this.mRageAdd, this.mRageAddInterval, this.mRageReward, this.mRageRewardExt);
			this.mStage = new ModelVariant(null, this.Data.Background);
			// Camera controller scale is the city size over 90, so a city of size 90 gives 1.
			this.mFieldControl = new CityCameraController(this.CameraController, this.mCamera, this.mStage.GetInstance(), this.Data.Size / 90f);
			this.Progress = 0.3f;
			var assetRequests = new List<UnitData>();
			// One asset request per troop type, using level 0 unit data from the matching side's
			// lookup.
			for (int i = 0; i < this.mArmy.Troops.Length; i++) {
				assetRequests.Add(scope.playerLookup.GetTile(this.mArmy.Troops[i].Type, 0));
			}
			for (int i = 0; i < this.Data.troops.Count; i++) {
				assetRequests.Add(enemyLookup.GetTile(this.Data.troops[i].Type, 0));
			}
			yield return this.StartCoroutine(ArmyUnitView.CreateLoadingProgressRoutine(assetRequests, this, 0.8f));

			this.Progress = 0.8f;
			this.Target = 1f;
			yield return null;

			// Built only after the asset coroutine finishes, so the views create units whose
			// assets are loaded.
			this.mLootPackage = new HonorTracker(gridState, loadingRoot, this.mBattle, false);
			this.mFieldView = new BattleFieldView(this.mBattle, this.mArmy.Troops, loadingRoot, this.CityGridOverlay, false);
			this.mFieldView.AddFinishedListener(EndBattle);
			// Sorts the army's troop array in place by CompareTroops before the troop list control
			// is built from the army.
			Array.Sort<Troop>(this.mArmy.Troops, scope.CompareTroops);
			this.mTroopList = new TroopListControl(this.mArmy, loadingRoot, scope.playerLookup, 160);
			this.mTroopList.AddChangeHandler(OnTroopSelectionChanged);
			if (Player.Current.Continent.IsTutorial) {
				this.mTroopList.SelectTroopType(0);
			}
			this.mDeployControl = new TroopDeployController(this.mBattle, this.mFieldView, this.Data, this.TouchTracker, 1, this.mCamera);
			// The deploy controller starts with whatever troop the list has selected;
			// OnTroopSelectionChanged keeps it in step later.
			this.mDeployControl.SelectedTroop = this.mTroopList.GetSelectedTroop();

			var commands = new List<TimedEntry>();
			// Each building becomes a tick-stamped opening command: kind 2 for normal buildings, 4
			// for battle obstacles, with a flag for State other than 1 and a loot record holding
			// id, health and loot.
			foreach (Building building in this.Data.buildings) {
				int kind = 2;
				if (building.Info.IsBattleObstacle) {
					kind = 4;
				}
				commands.Add(new TimedEntry() {
					Timestamp = 0L,
					Order = 1,
					Label = MarchCommandFactory.CreateMarchCommand((int)building.BuildingType, (int)building.Level, kind,
						(int)building.X, (int)building.Y, building.State != 1L, new LootRecord() {
							FirstValue = building.BuildingId,
							SecondValue = (long)building.Health,
							Loot = building.Loot
						}).ToJson(),
					Priority = this.mBattle.Engine.GetCurrentTick()
				});
			}
			// After the building commands, one command carries the defender's whole troop array in
			// slot 2 with order 3.
			commands.Add(new TimedEntry() {
				Timestamp = 0L,
				Slot = 2,
				Order = 3,
				Label = MarchCommandFactory.CreateTroopsCommand(this.Data.TroopsArray).ToJson(),
				Priority = this.mBattle.Engine.GetCurrentTick()
			});

			this.mInfoPanel = this.GetChild(StringTable.Get(-474673972));
			// Outside the tutorial the info panel button ends the battle early through
			// LoadBattleScope.OnButtonClicked; inside it the panel is hidden.
			if (this.mCell.Continent.IsTutorial == false) {
				this.mInfoPanel.GetEventListener().onClick = scope.OnButtonClicked;
			}
			else {
				this.mInfoPanel.SetActive(false);
			}
			this.mSpriteHolder = new SpriteHolder(this.GetChild<UISprite>(StringTable.Get(-474689831)));
			this.mPersonalInfo = this.GetChild(StringTable.Get(-474656800), StringTable.Get(-474655154));
			this.mEnemyInfo = this.GetChild(StringTable.Get(-474656800), StringTable.Get(-474655143));
			this.mUseItem = this.GetChild(StringTable.Get(-474628087));
			this.mPvPQuit = this.GetChild(StringTable.Get(-474628046));
			this.mInitialized = true;

			this.mPersonalInfo.GetChild<UIPrefabLoader>(StringTable.Get(-474633062)).Prefab = Player.Current.PortraitPrefab;
			this.mPersonalInfo.GetChild<UILabel>(StringTable.Get(-474622391)).text = LordInfo.FromUser(Player.Current).NameWithShortCode.LimitLengthTo(18);
			this.mPersonalInfo.GetChild<UILabel>(StringTable.Get(-474622391)).color = GameViewHelper.GetGreenColor();
			this.mPersonalInfo.GetComponent<UIPrefabLoader>().Prefab = Player.Current.FactionIcon;
			// Without an owner, the enemy panel shows the cell's NPC icon and name; with one, the
			// lord's portrait and name limited to 18 characters, coloured pale yellow for the
			// player's own faction and orange otherwise.
			if (this.mCell.HasOwner == false) {
				this.mEnemyInfo.GetChild<UIPrefabLoader>(StringTable.Get(-474633062)).Prefab = this.mCell.Info.NPC_Icon;
				this.mEnemyInfo.GetChild<UILabel>(StringTable.Get(-474622391)).text = this.mCell.Info.Name;
			}
			else {
				this.mEnemyInfo.GetChild<UIPrefabLoader>(StringTable.Get(-474633062)).Prefab = this.mCell.Lord.PortraitPrefab;
				this.mEnemyInfo.GetChild<UILabel>(StringTable.Get(-474622391)).text = this.mCell.Lord.NameWithShortCode.LimitLengthTo(18);
				var enemyName = this.mEnemyInfo.GetChild<UILabel>(StringTable.Get(-474622391));
				if (this.mCell.Lord.Faction == Player.Current.Faction) {
					enemyName.color = GameViewHelper.GetPaleYellowColor();
				}
				else {
					enemyName.color = GameViewHelper.GetOrangeColor();
				}
				this.mEnemyInfo.GetComponent<UIPrefabLoader>().Prefab = this.mCell.Lord.FactionIcon;
			}
			scope.tooltipSprite = this.GetChild<UISprite>(StringTable.Get(-474689875));
			scope.tooltipSprite.GetEventListener().onClick = scope.OnTooltipClicked;
			WidgetLayoutHelper.SetAnchorUpdateMode(this.gameObject, UIRect.AnchorUpdate.OnEnable);

			this.mPartyTroops = new List<Troop>();
			this.mEnemyTroops = new List<Troop>();
			this.mTriggeredBuilding = new List<IArmyUnit>();
			this.mLastReportTime = DateTime.UtcNow;
			// This value becomes both the order of the opening message and the seed time passed to
			// the engine's Start, so the server copy and the local engine get the same value.
			int timestamp = this.mLastReportTime.Millisecond;
			this.SetMarchingInfo(new MarchRequest2() {
				label = this.mArmy.ArmyID,
				resource = new RankGroup() {
					order = timestamp,
					label = ClientConstants.BATTLE_ENGINE_VERSION,
					entries = commands.ToArray()
				}
			});
			// Handlers are attached before Start so that readiness, every issued command and every
			// unit change from the first tick are caught.
			this.mBattle.Engine.SetReadyHandler(SetUpBattle);
			this.mBattle.Engine.SetCommandHandler(new PayloadCallback(OnCommandIssued));
			this.mBattle.Engine.CollectionChanged += SendNotifyChange;
			this.mBattle.Engine.Start(commands.ToArray(), timestamp, ClientConstants.BATTLE_ENGINE_VERSION);
		}
		private void ShowEntranceMarker () {
			// Loops until a unit is placed or the scene is disposed: SendNotifyChange sets
			// mUnitDeployed, and OnMarkerArrived calls this again after each pass.
			if (this._isDisposed == false && this.mUnitDeployed == false) {
				var context = new EntranceContext();
				context.owner = this;
				context.markerSize = AppEnvironment.GetManualScreenSize();
				context.marker = ResourceHelper.AddResourceChild(StringTable.Get(-474689890), GameViewHelper.GetRootObject());
				// The marker starts at the left screen edge, half the manual screen width left of
				// centre, turned 45 degrees and scaled 1.5.
				context.marker.transform.localPosition = new Vector3(context.markerSize.x / -2f, 0f, 0f);
				context.marker.transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
				context.marker.transform.localScale = Vector3.one * 1.5f;
				context.startOffset = new Vector2(-12f, 12f);
				// Target is grid point (-12, 12) mapped to world, then to screen pixels, divided
				// by the manual scale and shifted by half the marker size so it lines up with the
				// centred UI origin.
				context.screenPosition = ScreenGeometry.GridToWorld(context.startOffset);
				context.screenPosition = this.mCamera.WorldToScreenPoint(context.screenPosition) / AppEnvironment.GetManualScale();
				context.screenPosition.x -= context.markerSize.x / 2f;
				context.screenPosition.y -= context.markerSize.y / 2f;
				context.screenPosition.z = 0f;
				TweenPosition.Begin(context.marker, 0.5f, context.screenPosition).SetOnFinished(context.OnMarkerArrived);
			}
		}

		private void SetMarchingInfo (MarchRequest2 message) {
			// Nothing is sent in the tutorial; otherwise the engine's elapsed time is attached as
			// duration when the engine exists.
			if (this.mCell.Continent.IsTutorial == false) {
				if (mBattle != null && mBattle.Engine != null) {
					message.duration = mBattle.Engine.GetElapsedTime();
				}

				new ServerRequest510().WithRequest(message).SetDeferredHandler(OnNoticfyCompleted);
			}
		}

		private void OnCommandIssued (TimedEntry command) {
			MarchRequest2 message;
			// Most commands go out with only the army id; once more than 5 seconds have passed
			// since the last snapshot, the command rides on a full MakeNotifyChange message
			// instead.
			if ((DateTime.UtcNow - mLastReportTime).TotalSeconds > BATTLE_SNAPSHOT_INTERVAL) {
				message = this.MakeNotifyChange();
			}
			else {
				message = new MarchRequest2() { label = mArmy.ArmyID };
			}
			message.resource = new RankGroup() {
				order = mBattle.Engine.GetElapsedTime(),
				entries = new TimedEntry[] { command }
			};
			this.SetMarchingInfo(message);
		}

		private MarchRequest2 MakeNotifyChange () {
			// Keyed by BuildingId and seeded from the defender's starting health and loot, so a
			// duplicate id among non-obstacle buildings throws ArgumentException.
			Dictionary<long, LootRecord> loot = new Dictionary<long, LootRecord>();

			for (int i = 0; i < Data.buildings.Count; i++) {
				if (Data.buildings[i].Info.IsBattleObstacle == false) {
					loot.Add(Data.buildings[i].BuildingId, new LootRecord() {
						FirstValue = Data.buildings[i].BuildingId,
						SecondValue = (long)Data.buildings[i].Health,
						Loot = ResourceHelper.CloneValue<ResourceLoot>(Data.buildings[i].Loot)
					});
				}
			}

			// Buildings still on the field and buildings already removed both have their current
			// health and loot taken off the starting values.
			foreach (var bui in mBattle.Engine.GetTeamUnits(2).Values) {
				UpdateBuildingResourceLoot(loot, bui as IArmyUnit);
			}

			foreach (var bui in mTriggeredBuilding) {
				UpdateBuildingResourceLoot(loot, bui);
			}

			this.mLastReportTime = DateTime.UtcNow;


			// Tag 1 is the player's side and tag 2 the defender's; each list holds units lost, per
			// type and level.
			var partyTroops = UpdateTroopsLog(1);
			
			var enemyTroops = UpdateTroopsLog(2);
		
			Troop.AddTroops(partyTroops, this.mPartyTroops);
			Troop.AddTroops(enemyTroops, this.mEnemyTroops);
			
			return new MarchRequest2() {
				label = mArmy.ArmyID,
				troops = partyTroops.ToArray(),
				returningTroops = enemyTroops.ToArray(),
				rewards = new List<LootRecord>(loot.Values).ToArray()
			};
		}

		/// <summary>
		/// Turns a starting-value record into damage dealt: start health 1000, current 600 gives
		/// 400; loot is reduced by what the building still holds.
		/// </summary>
		private void UpdateBuildingResourceLoot (Dictionary<long, LootRecord> loot, IArmyUnit bui) {
			LootRecord rl;

			if (bui != null && MarchCommandFactory.IsBaseUnit(bui) && bui.BuildingData != null &&
				loot.TryGetValue(bui.BuildingData.FirstValue, out rl)) {

				rl.SecondValue -= (long)bui.Health;

				if (rl.Loot != null) {
					rl.Loot.Decrease(bui.BuildingData.Loot);
				}

				// A destroyed building gets bit 2 set in Category.
				if (bui.Health == (Fix64)0) {
					rl.Category |= 2;
				}

				// Zero damage means the building was untouched, so it is dropped from the report.
				if (rl.SecondValue == 0L) {
					loot.Remove(bui.BuildingData.FirstValue);
				}
			}
		}

		private void SendNotifyChange (object sender, CollectionChangedEventArgs e) {
			List<IUnitState> units = null;
			// Only Add and Remove carry units; other actions just reach the snapshot check at the
			// end.
			switch (e.Action) {
				case NotifyCollectionChangedAction.Add:
					units = e.NewItems as List<IUnitState>;
					break;
				case NotifyCollectionChangedAction.Remove:
					units = e.OldItems as List<IUnitState>;
					break;
			}
			if (units != null) {
				if (e.Action == NotifyCollectionChangedAction.Remove) {
					for (var i = 0; i < units.Count; i++) {
						var bui = units[i] as IArmyUnit;
						if (bui != null) {
							// Removed base units are kept for loot accounting only if they carry
							// loot; removed fighting units are added to the running loss lists by
							// tag.
							if (MarchCommandFactory.IsBaseUnit(bui)) {
								if (bui.BuildingData != null && bui.BuildingData.Loot != null) {
									mTriggeredBuilding.Add(bui);
								}
							}
							else {
								var tp = MarchCommandFactory.ToBaseUnitId(bui.UnitType);
								switch (units[i].UnitTag) {
									case 1:
										this.AddTroop(mPartyTroops, tp, bui.UnitLevel, bui.UnitAmount);
										break;
									case 2:
										this.AddTroop(mEnemyTroops, tp, bui.UnitLevel, bui.UnitAmount);
										break;
								}
							}
						}
					}
				}

				// Any tag 1 unit in the change means the player has deployed, which stops the
				// entrance marker and refreshes the troop list's selection state once on the
				// update loop.
				for (var i = 0; i < units.Count; i++) {
					if (units[i].UnitTag == 1) {
						this.mUnitDeployed = true;
						UpdateManager.BeginInvoke(PlushCostHint);
						break;
					}
				}
			}

			// Unit changes can also trigger the timed snapshot, so reports go out even when no
			// command is issued.
			if ((DateTime.UtcNow - mLastReportTime).TotalSeconds > BATTLE_SNAPSHOT_INTERVAL) {
				this.SetMarchingInfo(this.MakeNotifyChange());
			}
		}

		private void SetUpBattle () {
			// Hiding the loading screen and showing the grid are queued on the update loop rather
			// than run from the engine's callback.
			UpdateManager.BeginInvoke(() => {
				this.HideLoading();
				this.mFieldView.UpdateGridVisibility();
			});
			// Tutorial only: the entrance marker starts two seconds later and the holder's sprite
			// is hidden.
			if (Player.Current.Continent.IsTutorial) {
				UpdateManager.BeginInvoke(() =>
				{
					this.ShowEntranceMarker();
				}, 2.0f);
				UpdateManager.BeginInvoke(() => {
					this.mSpriteHolder.GetSprite().gameObject.SetActive(false);
				});
			}
		}

		private List<Troop> UpdateTroopsLog (int tag) {
			IArmyUnit bui;
			var ts = new List<Troop>();
			var d = this.mBattle.Engine.GetTeamUnits(tag);

			foreach (var uw in d.Values) {
				bui = uw as IArmyUnit;
				if (bui != null) {
					if (MarchCommandFactory.IsBaseUnit(bui) == false) {
						// Only units with deaths count: 20 deployed and 14 alive adds 6 to that
						// type and level.
						if (bui.AliveUnitAmount < bui.UnitAmount) {
							this.AddTroop(
								ts,
								MarchCommandFactory.ToBaseUnitId(bui.UnitType),
								bui.UnitLevel,
								bui.UnitAmount - bui.AliveUnitAmount
							);
						}
					}
				}
			}
			return ts;
		}

		/// <summary>
		/// Merges by type and level: adding 5 to an existing entry of 3 gives 8; a new entry is
		/// made only when Amount is positive.
		/// </summary>
		private void AddTroop (List<Troop> ts, int type, int level, int Amount) {
			for (int i = 0; i < ts.Count; i++) {
				if (ts[i].Type == type && ts[i].Level == level) {
					ts[i].Amount += Amount;
					Amount = 0;
					break;
				}
			}
			if (Amount > 0) {
				ts.Add(new Troop() {
					Type = type,
					Level = level,
					Amount = Amount
				});
			}
		}

		/// <summary>
		/// Survivors, not losses: each non-base player unit adds its alive amount by type and
		/// level.
		/// </summary>
		private Troop [] ConstructAlliedUnits () {
			IArmyUnit bui;
			var ats = new List<Troop>();
			var teams = this.mBattle.Engine.GetTeamUnits(1);
			foreach (var unitInfo in teams.Values) {
				bui = unitInfo as IArmyUnit;
				if (bui != null && MarchCommandFactory.IsBaseUnit(bui) == false) {
					this.AddTroop(ats,
						MarchCommandFactory.ToBaseUnitId(bui.UnitType),
						bui.UnitLevel,
						bui.AliveUnitAmount
					);
				}
			}
			return ats.ToArray();
		}

		/// <summary>
		/// For cell type 1: 2 if any non-trap base unit of type 0 remains on team 2, else 1 if any
		/// other non-trap unit remains, else 3. For other cells: 2 if any non-trap team 2 unit
		/// remains, else 1; traps never count.
		/// </summary>
		private int WhichTeamWinBattle () {
			IArmyUnit bui;
			var teams = this.mBattle.Engine.GetTeamUnits(2);
			var result = 2;
			if (mCell.Type == 1) {
				result = 3;
				foreach (var unitInfo in teams.Values) {
					bui = unitInfo as IArmyUnit;
					if (bui != null && bui.ArmyUnitInfo.IsTrap == false) {
						result = 1;

						if (MarchCommandFactory.IsBaseUnit(bui) &&
							bui.UnitType == 0) {

							result = 2;
							break;
						}
					}
				}
			}
			else {
				result = 1;
				foreach (var unitInfo in teams.Values) {
					bui = unitInfo as IArmyUnit;
					if (bui != null && bui.ArmyUnitInfo.IsTrap == false) {
						result = 2;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The engine's elapsed time becomes the report duration, and the reply goes to
		/// ReportContext, which opens the result dialog with whichTeamWin as its phase.
		/// </summary>
		private void StartQuite (MarchRequest2 initMessage, int whichTeamWin) {
			var context = new ReportContext();
			context.phase = whichTeamWin;
			context.report = initMessage;
			context.owner = this;
			if (this.mBattle != null && this.mBattle.Engine != null) {
				context.report.duration = this.mBattle.Engine.GetElapsedTime();
			}

			new SubmitRequest().WithRequest(context.report).SetDeferredHandler(context.OnReportResponse);
		}

		private void EndBattle () {
			var context = new EndBattleContext();
			context.Owner = this;
			// The outcome is read from the team lists before the engine is stopped.
			context.Outcome = this.WhichTeamWinBattle();
			this.mArmy.State = 2;
			// The army is set to state 2 and its LastUpdate moves forward one millisecond before
			// it is stored in the player's report list.
			this.mArmy.LastUpdate = this.mArmy.LastUpdate.AddMilliseconds(1);
			Player.Current.Report.AddOrSwap(this.mArmy);

			// The end handler is attached before Stop so that the CollectionChanged subscription
			// is removed once the engine stops.
			mBattle.Engine.SetEndHandler(context.OnEngineStopped);
			
			mBattle.Engine.Stop();

			float rewardDelay = 0f;

			// In this case the loot totals are taken back from the army and shown on the tracker,
			// and the result waits 1 second instead of showing at once.
			if (IsTrophyTimeElapsed(context.Outcome)) {
				MarchRequest2 msg = this.MakeNotifyChange();
				msg.SumRewards();

				if (msg.totalCrystal != 0L || msg.totalMithril != 0L || msg.totalGold != 0L) {
					this.mArmy.Crystal -= msg.totalCrystal;
					this.mArmy.Mithril -= msg.totalMithril;
					this.mArmy.Gold -= msg.totalGold;

					this.mLootPackage.AddCounters(msg.totalCrystal, msg.totalMithril, msg.totalGold);

					rewardDelay = 1f;
				}
			}

			UpdateManager.BeginInvoke(context.ShowResult, rewardDelay);

			// A running sprite holder is flagged and finished; one that is only active is hidden.
			if(this.mSpriteHolder.IsRunning())
			{
				this.mSpriteHolder.SetFlag(true);
				this.mSpriteHolder.Finish();
			}
			else if(this.mSpriteHolder.IsActive())
			{
				this.mSpriteHolder.Hide();
			}
		}

		private bool IsTrophyTimeElapsed (int which) {
			bool to = false;

			// True only when outcome is 2, the player has no units on the field, and every troop
			// in the army has an amount of 0 or less, so nothing is left to deploy.
			if (which == 2 && mBattle.CountUnits(1) == 0) {

				to = true;
				for (int i = 0; i < mArmy.Troops.Length; i++) {
					if (mArmy.Troops[i].Amount > 0L) {
						to = false;
						break;
					}
				}
			}
			return to;
		}

		private void OnTroopSelectionChanged (object sender, EventArgs e) {
			this.mDeployControl.SelectedTroop = this.mTroopList.GetSelectedTroop();
		}

		private static void OnNoticfyCompleted (ResultResponse r, ManagedSocket socket) {
			// Replies to in-battle reports are only logged on failure; the battle goes on either
			// way.
			if (!BaseResponse.SUCCESS(r)) {
				Debug.LogError(r.ToJson());
			}
		}
		
		private void PlushCostHint () {
			// Passes whether the player's unit count on the field has reached
			// MaxUnitsOnBattleField.
			this.mTroopList.SetSelectionEnabled(mBattle.CountUnits(1) >= mBattle.MaxUnitsOnBattleField);
		}

		private void ShowRewardDialog () {
			// While the comparison dialog is open the info dialog is hidden; closing it shows the
			// info dialog again if both it and the scene are still alive.
			if (this._isDisposed == false && this.mReport != null) {
				if (this.mInfoDialog != null && this.mInfoDialog.IsDisposed == false) {
					this.mInfoDialog.DialogObject.SetActive(false);
				}

				ArmyCompareDialog.ShowFullScreen(this.mReport, null, Player.Current.Id).OnDialogClosed += (UIDialog dialog) =>
				{
					if (this._isDisposed == false && this.mInfoDialog != null &&
						this.mInfoDialog.IsDisposed == false) {
						this.mInfoDialog.DialogObject.SetActive(true);
					}
				}
				;
			}
		}

		private sealed partial class EndBattleContext {
			internal int Outcome;
			internal BattleScene Owner;

			/// <summary>
			/// A stopped engine sends no more snapshots.
			/// </summary>
			internal void OnEngineStopped () {
				if (this.Owner.mBattle != null) {
					this.Owner.mBattle.Engine.CollectionChanged -= this.Owner.SendNotifyChange;
				}
			}

			/// <summary>
			/// The last snapshot goes to the server with the outcome and the player's units still
			/// on the field.
			/// </summary>
			internal void ShowResult () {
				// A scene disposed during the reward delay sends nothing.
				if (this.Owner._isDisposed == false) {
					MarchRequest2 message = this.Owner.MakeNotifyChange();
					message.phase = this.Outcome;
					message.defenders = this.Owner.ConstructAlliedUnits();
					this.Owner.StartQuite(message, this.Outcome);
				}
			}
		}

		private sealed partial class LoadBattleScope {
			internal ITileProvider playerLookup;
			internal UISprite tooltipSprite;
			internal BattleScene parent;

			/// <summary>
			/// Troops are ordered by the count value of each type's level-0 unit data, as in the
			/// training list.
			/// </summary>
			internal int CompareTroops (Troop a, Troop b) {
				// A lower count sorts first; ties keep no fixed order, since Array.Sort is not
				// stable.
				return this.playerLookup.GetTile(a.Type, 0).count.CompareTo(this.playerLookup.GetTile(b.Type, 0).count);
			}

			/// <summary>
			/// Ends the battle through the field view's timer, so the end runs once.
			/// </summary>
			internal void OnButtonClicked (GameObject go) {
				// The click handler is removed first so that a second click cannot restart the
				// end.
				this.parent.mInfoPanel.GetEventListener().onClick = null;
				this.parent.mFieldView.SetRemainingTime(0L);
			}

			internal void OnTooltipClicked (GameObject go) {
				this.tooltipSprite.gameObject.SetActive(false);
			}
		}

		private sealed partial class EntranceContext {
			internal GameObject marker;
			internal Vector2 startOffset;
			internal Vector3 screenPosition;
			internal Vector2 markerSize;
			internal BattleScene owner;

			/// <summary>
			/// The marker stays a second, then starts again until a unit is placed.
			/// </summary>
			internal void OnMarkerArrived () {
				UpdateManager.BeginInvoke(() => {
					// The current marker is destroyed before ShowEntranceMarker makes a new one,
					// so at most one marker is shown at a time.
					ResourceHelper.DestroyAndClear(ref this.marker);
					this.owner.ShowEntranceMarker();
				}, 1f);
			}
		}

		private sealed partial class ReportContext {
			internal int phase;
			internal MarchRequest2 report;
			internal BattleScene owner;

			/// <summary>
			/// The result dialog shows the outcome; its report button is there only when the
			/// server sent a report.
			/// </summary>
			internal void OnReportResponse (ResultResponse r, ManagedSocket socket) {
				// Failures are logged, but the dialog still opens with the outcome as long as the
				// scene is alive.
				if (r != null && BaseResponse.SUCCESS(r) == false) {
					Debug.LogError(r.ToJson());
				}
				if (this.owner._isDisposed == false) {
					if (BaseResponse.SUCCESS(r)) {
						this.owner.mReport = r.Result;
					}
					this.owner.mInfoDialog = LordInfoDialog2.CreateLordDialog(LordInfo.FromUser(Player.Current), this.phase);
					// The report panel opens only when a successful reply has stored a report in
					// mReport.
					this.owner.mInfoDialog.SetPanelOpen(this.owner.mReport != null);
					this.owner.mInfoDialog.AddConfirmListener(this.owner.ShowRewardDialog);
				}
			}
		}
	}
}
