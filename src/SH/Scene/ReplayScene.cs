/*
 * These three scenes pass data between scene loads through static pending fields, which each Start
 * reads and clears. ReplayScene takes a battle report and a viewer. It uses cached save data or
 * asks the server for it, then builds the battle engine, views and player panels over several
 * frames in a coroutine. Engine callbacks then start playback and, later, show the resource change
 * and a result dialog. ResourceScene checks ownership, requests the city behind a map cell, and
 * builds a preview of it. SplashScene guards navigation with a static flag, resets connection and
 * pause state, and after a delay swaps in a pending player before loading Home_Scene.
 */
namespace SH.Scene
{
    using DarkTonic.MasterAudio;
    using Mineria.GUI;
    using Mineria.Network;
    using Mineria.Utils;
    using SH.Controller;
    using SH.GUI.Control;
    using SH.Model;
    using SH.View;
    using System;
    using System.Collections;
    using UnityEngine;

    public sealed partial class ReplayScene : BaseScene, UIDialog.IFullScreenEffect, ILoadingProgress
    {
        /// <summary>
        /// Hand-off from Show to Start. Start clears both after reading them, and it reads
        /// report.AttackerName without a null check, so the scene must be entered through Show.
        /// </summary>
        private static LordInfo pendingViewer;
        private static BattleReport pendingReport;
        /// <summary>
        /// Assigned in the Inspector. LoadReplay looks up the child camera "BV_ReplayCamera" under
        /// it.
        /// </summary>
        public GameObject CameraController;
        /// <summary>
        /// Passed unchanged to BattleFieldView in LoadReplay.
        /// </summary>
        public Material CityGridOverlay;
        private FullScreenEffect fullScreenEffect;
        private CityCameraController battleCamera;
        /// <summary>
        /// Null until LoadReplay builds the engine, so SetBattleSpeed does nothing before then.
        /// </summary>
        private IBattleContext battleContext;
        private BattleFieldView battleField;
        private ModelVariant background;
        private HonorTracker honorTracker;
        /// <summary>
        /// Crystal, Mithril and Gold of the army before the replay runs. OnCarnageDamageCalculated
        /// compares against it to see what the replay itself changed. If saveData.Army is null, all
        /// three stay zero.
        /// </summary>
        private PlayerResources initialResources;
        private SpriteHolder spriteHolder;
        private TroopItemControl generalControl;
        private BattleReport report;
        private PlayerSaveData saveData;
        private LordInfo viewer;
        /// <summary>
        /// The result of ProcessBattleActions plus 3000. StartPlayback passes it to the battle
        /// field as remaining time only when it is positive.
        /// </summary>
        private long resultDelay;

        /// <summary>
        /// a is the report to replay and b the viewer whose user ID and faction decide name colours
        /// and the result shown. Both are stored for Start before the scene change.
        /// </summary>
        public static void Show(BattleReport a, LordInfo b)
        {
            ReplayScene.pendingViewer = b;
            ReplayScene.pendingReport = a;
            Mineria.GUI.SceneManager.NavigateTo("ReplayScene", "Splash_Scene");
        }

        /// <summary>
        /// Forwards to the FullScreenEffect that Start finds in the scene, so it only works after
        /// Start has run.
        /// </summary>
        public UIDialog.FullScreenEffect Effect
        {
            get
            {
                return this.fullScreenEffect.Effect;
            }
            set
            {
                this.fullScreenEffect.Effect = value;
            }
        }

        /// <summary>
        /// The ILoadingProgress end step: hides the loading screen.
        /// </summary>
        public void FinishLoading()
        {
            this.HideLoading();
        }

        /// <summary>
        /// Looks the LoadingBar up again on every access. It reads 0 when there is none, and a
        /// write is then dropped.
        /// </summary>
        public float Progress
        {
            get
            {
                LoadingBar componentInChildren = base.GetComponentInChildren<LoadingBar>();
                float num;
                if (componentInChildren != null)
                {
                    num = componentInChildren.Progress;
                }
                else
                {
                    num = 0f;
                }
                return num;
            }
            set
            {
                LoadingBar componentInChildren = base.GetComponentInChildren<LoadingBar>();
                if (componentInChildren != null)
                {
                    componentInChildren.Progress = value;
                }
            }
        }

        /// <summary>
        /// Same lookup as Progress. Start sets it to 0.3 and LoadReplay to 1 once the first frame
        /// of work is done.
        /// </summary>
        public float Target
        {
            get
            {
                LoadingBar componentInChildren = base.GetComponentInChildren<LoadingBar>();
                float num;
                if (componentInChildren != null)
                {
                    num = componentInChildren.Target;
                }
                else
                {
                    num = 0f;
                }
                return num;
            }
            set
            {
                LoadingBar componentInChildren = base.GetComponentInChildren<LoadingBar>();
                if (componentInChildren != null)
                {
                    componentInChildren.Target = value;
                }
            }
        }

        /// <summary>
        /// Battle music starts first. Cached save data for the attacker is used if it holds replay
        /// text; if no cache exists, it is requested from the server. Either way LoadReplay starts
        /// or an error dialog appears.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            Mineria.Audio.AudioManager.PlayMusic("SH/BGM_Battle");
            this.fullScreenEffect = UnityEngine.Object.FindObjectOfType<FullScreenEffect>();
            // Clearing the statics right after reading keeps a later load of this scene from
            // picking up a stale report.
            this.report = ReplayScene.pendingReport;
            this.viewer = ReplayScene.pendingViewer;
            ReplayScene.pendingReport = null;
            ReplayScene.pendingViewer = null;
            // Must come before LoadReplay, which anchors the general portrait to
            // GameViewHelper.GetRootObject().
            GameViewHelper.SetRootObject(MineriaExtensions.FindChildByName(this, "BMN"));
            this.Progress = 0f;
            this.Target = 0.3f;
            // A cache with no Resources, or with empty Base64Replay, is not re-requested; both
            // cases end in the download-failed error.
            this.saveData = PlayerSaveData.Load(this.report.AttackerName);
            if (this.saveData != null)
            {
                if (this.saveData.Resources != null)
                {
                    if (ClientConstants.HasText(this.saveData.Resources.Base64Replay))
                    {
                        base.StartCoroutine(this.LoadReplay());
                    }
                    else
                    {
                        this.ShowError(Localization.Get("Battle_Replay_Failed_Download"));
                    }
                }
                else
                {
                    this.ShowError(Localization.Get("Battle_Replay_Failed_Download"));
                }
            }
            else
            {
                // Only a missing cache reaches the server. The attacker name goes in the label
                // field, and OnReplayLoaded receives the reply.
                new ToggleRequest().WithRequest(new MarchRequest2 {
                    label = this.report.AttackerName
                }).SetDeferredHandler(new ServerRequest<MarchRequest2, ResultResponse>.ResponseCallback(this.OnReplayLoaded));
            }
        }

        /// <summary>
        /// a is the message text. Closing the dialog leads back through OnErrorDialogClosed, and
        /// MoveDialogOverLoading keeps it above the loading screen still on display.
        /// </summary>
        private void ShowError(string a)
        {
            ConfirmDialog2 dialog = ConfirmDialog2.CreateConfirmDialog(Localization.Get("Dialog_Error"), a);
            dialog.OnDialogClosed += ReplayScene.OnErrorDialogClosed;
            this.MoveDialogOverLoading(dialog);
        }

        /// <summary>
        /// The speed is reset before battleContext is destroyed, because SetBattleSpeed needs the
        /// context. In the other order, a skipped replay would leave Time.timeScale at 4. Static
        /// explosion, effect and ammo pools are emptied as well, since they outlive the scene.
        /// </summary>
        protected override void _DisposeInternal()
        {
            this.SetBattleSpeed(1);
            ResourceHelper.DestroyAndClear<SpriteHolder>(ref this.spriteHolder);
            ResourceHelper.DestroyAndClear<HonorTracker>(ref this.honorTracker);
            ResourceHelper.DestroyAndClear<CityCameraController>(ref this.battleCamera);
            ResourceHelper.DestroyAndClear<BattleFieldView>(ref this.battleField);
            ResourceHelper.DestroyAndClear<IBattleContext>(ref this.battleContext);
            ResourceHelper.DestroyAndClear<ModelVariant>(ref this.background);
            ResourceHelper.DestroyAndClear<TroopItemControl>(ref this.generalControl);
            ExplosionView.ClearExplosionMap();
            EffectSpawner.ClearActiveEffects();
            AmmoEmitter.AmmoPool.ClearPool();
            base._DisposeInternal();
        }

        /// <summary>
        /// Engine speed and Unity's Time.timeScale change together. With a = 4, every scaled timer
        /// and animation in the game also runs four times as fast until the speed is set back to 1.
        /// </summary>
        private void SetBattleSpeed(int a)
        {
            if (this.battleContext != null)
            {
                this.battleContext.Engine.SetSpeed(a);
                UnityEngine.Time.timeScale = a;
            }
        }

        /// <summary>
        /// Split by yield return null into three frames, so the loading bar can redraw between the
        /// heavy steps. Requires saveData with non-null Resources, which both callers check.
        /// </summary>
        private IEnumerator LoadReplay()
        {
            this.Progress = 0.2f;
            yield return null;

            // The attacker side is built from Position and Troops, the defender side from
            // Destination and Garrison. attackerSetup is used again later for the general
            // portrait.
            ITileProvider attackerSetup = new LevelLookup(this.saveData.Position, this.saveData.Troops);
            ITileProvider defenderSetup = new LevelLookup(this.saveData.Destination, this.saveData.Garrison);
            this.battleContext = new BattleEngine(this.saveData.Gold, this.saveData.Gold, this.saveData.Level, this.saveData.Army, Formation.Current, attackerSetup, this.saveData.Research, defenderSetup, this.saveData.Queue, this.saveData.Experience, this.saveData.Rank, this.saveData.Morale, this.saveData.Flags, this.saveData.Version);
            this.background = new ModelVariant(null, this.saveData.Wood);
            // The last argument is saveData.Gold divided by 90. For example, 1800 gives 20.
            this.battleCamera = new CityCameraController(this.CameraController, this.CameraController.GetChild<Camera>("BV_ReplayCamera"), this.background.GetInstance(), this.saveData.Gold / 90f);
            // The snapshot is taken after the engine is built but before ProcessBattleActions, so
            // it holds the army values from before the replay.
            this.initialResources = new PlayerResources();
            if (this.saveData.Army != null)
            {
                this.initialResources.Crystal = this.saveData.Army.Crystal;
                this.initialResources.Mithril = this.saveData.Army.Mithril;
                this.initialResources.Gold = this.saveData.Army.Gold;
            }
            GameObject attackerPanel = MineriaExtensions.FindChildByName(this, "BF_Grid");
            // The final flag is true whenever the viewer is not the report's defender.
            // BattleFieldView gets the same flag.
            this.honorTracker = new HonorTracker(this.saveData.Army, attackerPanel, this.battleContext, !this.report.IsUserDefender(this.viewer.UserID));
            this.battleField = new BattleFieldView(this.battleContext, null, attackerPanel, this.CityGridOverlay, !this.report.IsUserDefender(this.viewer.UserID));
            this.Progress = 0.3f;
            this.Target = 1f;
            yield return null;

            // The panel named BF_AttackerDetail is filled from report.DefenderLord, and
            // BF_DefenderDetail from report.Cell and report.Defender.
            GameObject playerPortrait = this.GetChild("UI_Root", "BF_AttackerDetail");
            GameObject defenderPanel = this.GetChild("UI_Root", "BF_DefenderDetail");
            playerPortrait.GetChild<UIPrefabLoader>("PlayerPic").Prefab = this.report.DefenderLord.PortraitPrefab;
            // 0x12 is 18, so names longer than that are cut by LimitLengthTo.
            playerPortrait.GetChild<UILabel>("PlayerName").text = this.report.DefenderLord.NameWithShortCode.LimitLengthTo(0x12);
            // Green marks the viewer's own name. Pale yellow marks the viewer's faction and orange
            // any other faction.
            if (this.report.DefenderLord.UserID == this.viewer.UserID)
            {
                playerPortrait.GetChild<UILabel>("PlayerName").color = GameViewHelper.GetGreenColor();
            }
            else
            {
                playerPortrait.GetChild<UILabel>("PlayerName").color = (this.report.DefenderLord.Faction == this.viewer.Faction) ? GameViewHelper.GetPaleYellowColor() : GameViewHelper.GetOrangeColor();
            }
            playerPortrait.GetComponent<UIPrefabLoader>().Prefab = this.report.DefenderLord.FactionIcon;
            // A cell without an owner shows its NPC icon and cell name. It gets no name colour and
            // no faction icon.
            if (!this.report.Cell.HasOwner)
            {
                defenderPanel.GetChild<UIPrefabLoader>("PlayerPic").Prefab = this.report.Cell.Info.NPC_Icon;
                defenderPanel.GetChild<UILabel>("PlayerName").text = this.report.Cell.Info.Name;
            }
            else
            {
                defenderPanel.GetChild<UIPrefabLoader>("PlayerPic").Prefab = this.report.Cell.Lord.PortraitPrefab;
                defenderPanel.GetChild<UILabel>("PlayerName").text = this.report.Cell.Lord.NameWithShortCode.LimitLengthTo(0x12);
                if (this.report.Defender.UserID == this.viewer.UserID)
                {
                    defenderPanel.GetChild<UILabel>("PlayerName").color = GameViewHelper.GetGreenColor();
                }
                else
                {
                    defenderPanel.GetChild<UILabel>("PlayerName").color = (this.report.Defender.Faction == this.viewer.Faction) ? GameViewHelper.GetPaleYellowColor() : GameViewHelper.GetOrangeColor();
                }
                defenderPanel.GetComponent<UIPrefabLoader>().Prefab = this.report.Defender.FactionIcon;
            }
            // Both side decorations are hidden when the cell's coordinates fall inside its
            // continent's cell rect.
            if (this.report.Cell.Continent.IsInsideCellRect(this.report.Cell.X, this.report.Cell.Y))
            {
                attackerPanel.GetChild("BF_LeftDecoration").SetActive(false);
                attackerPanel.GetChild("BF_RightDecoration").SetActive(false);
            }
            // Both handlers are registered before ProcessBattleActions runs, so they are in place
            // from the start of processing.
            this.battleContext.Engine.SetReadyHandler(new Action(this.OnBattleReady));
            this.battleContext.Engine.SetCarnageHandler(new Action(this.OnCarnageDamageCalculated));
            // The last argument is 3. The 3000 added to the result gives the value StartPlayback
            // hands to the battle field.
            this.resultDelay = this.battleContext.Engine.ProcessBattleActions(this.saveData.Resources.InitSeed, this.saveData.Resources.PreRaidSeed, this.saveData.Resources.Base64Replay, 3) + 3000L;
            this.GetEventListener("BR_Exit").onClick = new UIEventListener.VoidDelegate(this.OnExitClicked);
            this.GetEventListener("BR_Skip").onClick = new UIEventListener.VoidDelegate(this.OnSkipClicked);
            // The general portrait is built only when the report has both a general and its troop.
            if ((this.report.AttackerGeneral != null) && (this.report.AttackerGeneral.Troop != null))
            {
                this.generalControl = new TroopItemControl(GameViewHelper.GetRootObject(), attackerSetup);
                this.generalControl.Troop = this.report.AttackerGeneral.Troop;
                this.generalControl.ShowBadge = false;
                this.generalControl.ShowAmount = false;
                // Press, hold, drag, scale and click handling are turned off, so the portrait
                // cannot be interacted with.
                this.generalControl.UIObject.GetComponent<UIButtonScale>().enabled = false;
                this.generalControl.UIObject.GetComponent<PressAndHold>().enabled = false;
                this.generalControl.UIObject.GetComponent<UIDragScrollView>().enabled = false;
                this.generalControl.UIObject.GetComponent<ButtonClicker>().enabled = false;
                UIWidget component = this.generalControl.UIObject.GetComponent<UIWidget>();
                component.topAnchor.target = GameViewHelper.GetRootObject().transform;
                component.bottomAnchor.target = GameViewHelper.GetRootObject().transform;
                component.leftAnchor.target = GameViewHelper.GetRootObject().transform;
                component.rightAnchor.target = GameViewHelper.GetRootObject().transform;
                // Relative 0 anchors every edge to the left or bottom of the root. With left 20,
                // right 160, bottom 160 and top 300, the widget is a 140 by 140 box starting 20
                // units in and 160 up.
                component.leftAnchor.Set(0f, 20f);
                component.rightAnchor.Set(0f, 160f);
                component.bottomAnchor.Set(0f, 160f);
                component.topAnchor.Set(0f, 300f);
                WidgetLayoutHelper.ResetAnchors(component.gameObject);
            }
            this.spriteHolder = new SpriteHolder(this.GetChild<UISprite>("BF_ChordBG"));
            this.spriteHolder.SetFlag(true);
            // From here on, anchors recalculate only when a widget is enabled.
            WidgetLayoutHelper.SetAnchorUpdateMode(this.gameObject, UIRect.AnchorUpdate.OnEnable);
        }

        /// <summary>
        /// Each delta is the report's figure minus what the army gained during the replay. For
        /// example, Crystal starts at 100, the replay leaves it at 130, and AttackerGold is 50: the
        /// delta is 50 - 30 = 20, and Crystal ends at 150, the start plus the report's figure.
        /// </summary>
        private void OnCarnageDamageCalculated()
        {
            RewardContext context = new RewardContext();
            context.owner = this;
            // The pairing follows the code: AttackerGold with Crystal, DefenderGold with Mithril,
            // LootGold with Gold.
            context.attackerGoldDelta = this.report.AttackerGold - (this.saveData.Army.Crystal - this.initialResources.Crystal);
            context.attackerMithrilDelta = this.report.DefenderGold - (this.saveData.Army.Mithril - this.initialResources.Mithril);
            context.attackerCrystalDelta = this.report.LootGold - (this.saveData.Army.Gold - this.initialResources.Gold);
            float delay = 0f;
            // The army is adjusted and the counters animated only if some delta is non-zero. The
            // summary then waits a delay of 1 instead of 0.
            if (((context.attackerGoldDelta != 0L) || (context.attackerMithrilDelta != 0L)) || (context.attackerCrystalDelta != 0L))
            {
                this.saveData.Army.Crystal += context.attackerGoldDelta;
                this.saveData.Army.Mithril += context.attackerMithrilDelta;
                this.saveData.Army.Gold += context.attackerCrystalDelta;
                // Both actions run later through UpdateManager, which is why RewardContext checks
                // whether the scene has been disposed.
                UpdateManager.BeginInvoke(new Action(context.AnimateResourceChange));
                delay = 1f;
            }
            UpdateManager.BeginInvoke(new Action(context.ShowBattleSummary), delay);
            this.spriteHolder.Refresh();
        }

        /// <summary>
        /// Playback starts through UpdateManager rather than inside the engine callback.
        /// </summary>
        private void OnBattleReady()
        {
            UpdateManager.BeginInvoke(new Action(this.StartPlayback));
        }

        /// <summary>
        /// Accepted only on success, with Details, its Resources and non-empty replay text. The
        /// data is saved, then replaces saveData before LoadReplay starts. Every other reply shows
        /// the download-failed error.
        /// </summary>
        private void OnReplayLoaded(ResultResponse a, ManagedSocket b)
        {
            if ((BaseResponse.SUCCESS(a) && (a.Details != null)) && (a.Details.Resources != null))
            {
                if (ClientConstants.HasText(a.Details.Resources.Base64Replay))
                {
                    a.Details.Save();
                    this.saveData = a.Details;
                    base.StartCoroutine(this.LoadReplay());
                }
                else
                {
                    this.ShowError(Localization.Get("Battle_Replay_Failed_Download"));
                }
            }
            else
            {
                this.ShowError(Localization.Get("Battle_Replay_Failed_Download"));
            }
        }

        /// <summary>
        /// The return runs through UpdateManager instead of inside the dialog's close event.
        /// </summary>
        private static void OnErrorDialogClosed(UIDialog a)
        {
            UpdateManager.BeginInvoke(new Action(ReplayScene.ReturnToPrevious));
        }

        /// <summary>
        /// Called once the engine reports ready, through OnBattleReady. The loading screen stays up
        /// until then.
        /// </summary>
        private void StartPlayback()
        {
            this.HideLoading();
            if (this.resultDelay > 0L)
            {
                this.battleField.SetRemainingTime(this.resultDelay);
            }
        }

        /// <summary>
        /// Every exit from this scene goes through GameViewHelper.RunStartupAction.
        /// </summary>
        private static void ReturnToPrevious()
        {
            GameViewHelper.RunStartupAction();
        }

        private void OnExitClicked(GameObject a)
        {
            ReplayScene.ReturnToPrevious();
        }

        /// <summary>
        /// Plays the rest of the battle at four times the speed; dispose sets it back.
        /// </summary>
        private void OnSkipClicked(GameObject a)
        {
            this.SetBattleSpeed(4);
        }

        private sealed partial class RewardContext
        {
            /// <summary>
            /// Set by OnCarnageDamageCalculated and already added to the army.
            /// AnimateResourceChange applies the opposite sign to the counters.
            /// </summary>
            internal long attackerGoldDelta;
            internal long attackerMithrilDelta;
            internal long attackerCrystalDelta;
            /// <summary>
            /// Both deferred methods check owner._isDisposed, because the scene can be torn down
            /// before UpdateManager runs them.
            /// </summary>
            internal ReplayScene owner;

            /// <summary>
            /// The counters give back what the army took, the other way from the army's change.
            /// </summary>
            internal void AnimateResourceChange()
            {
                if (!this.owner._isDisposed)
                {
                    this.owner.honorTracker.AddCounters(-this.attackerGoldDelta, -this.attackerMithrilDelta, -this.attackerCrystalDelta);
                }
            }

            /// <summary>
            /// The result for the viewer; confirming it opens the report.
            /// </summary>
            internal void ShowBattleSummary()
            {
                if (!this.owner._isDisposed)
                {
                    RewardRequestContext context = new RewardRequestContext();
                    context.context = this;
                    // The dialog shows the viewer with the report's outcome for the viewer's user
                    // ID.
                    context.request = LordInfoDialog2.CreateLordDialog(this.owner.viewer, this.owner.report.OutcomeForUser(this.owner.viewer.UserID));
                    context.request.AddConfirmListener(new Action(context.ShowReport));
                }
            }

            /// <summary>
            /// Holds the result dialog together with its RewardContext, so the confirm callback can
            /// reach the report and the viewer.
            /// </summary>
            private sealed class RewardRequestContext
            {
                internal LordInfoDialog2 request;
                internal RewardContext context;

                /// <summary>
                /// The result dialog is hidden while the report is open and shown again after.
                /// </summary>
                internal void ShowReport()
                {
                    this.request.DialogObject.SetActive(false);
                    // The report opens with a null second argument and the viewer's user ID.
                    // Closing it calls OnReportClosed.
                    ArmyCompareDialog.ShowFullScreen(this.context.owner.report, null, this.context.owner.viewer.UserID).OnDialogClosed += this.OnReportClosed;
                }

                /// <summary>
                /// If the result dialog was disposed while the report was open, it stays hidden.
                /// </summary>
                private void OnReportClosed(UIDialog a)
                {
                    if (!this.request.IsDisposed)
                    {
                        this.request.DialogObject.SetActive(true);
                    }
                }
            }
        }
    }

    public sealed partial class ResourceScene : BaseScene, UIDialog.IFullScreenEffect, ILoadingProgress
    {
        /// <summary>
        /// Hand-off from Open or OpenForGuildMember to Start. OpenForGuildMember does not set
        /// pendingArmy. Start clears both after reading them.
        /// </summary>
        private static MapCell pendingCell;
        private static Army pendingArmy;
        /// <summary>
        /// Assigned in the Inspector. ViewRoot parents the background and city objects, and
        /// ViewCamera holds the camera "BV_ReplayCamera".
        /// </summary>
        public GameObject ViewRoot;
        public GameObject ViewCamera;
        private FullScreenEffect fullScreenEffect;
        private CityCameraController battleCamera;
        private BuildingDragController dragController;
        private ModelVariant background;
        private CityObjectsController cityObjects;
        private CombatEffectsManager combatEffects;
        private UILabel coordsLabel;
        private CityPanel cityPanel;
        private GuildInfoCard guildInfoCard;
        private GuildNexusPreview guildNexusPreview;
        private MapCell cell;
        private Army army;
        private CityBase city;

        /// <summary>
        /// a is the cell and b the army to preview. Only cells owned by the current player pass.
        /// The cell is cloned, so the scene works on a copy, and the map position is set before
        /// navigating.
        /// </summary>
        public static void Open(MapCell a, Army b)
        {
            if (a.IsOwnedBy(Player.Current))
            {
                MainScene.SetMapViewPosition(a.CenterMapLocation);
                ResourceScene.pendingArmy = b;
                ResourceScene.pendingCell = (MapCell) a.Clone();
                Mineria.GUI.SceneManager.NavigateTo("ResourceScene", "Splash_Scene");
            }
            else
            {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_NO_PERMISSION);
            }
        }

        /// <summary>
        /// Requires type 8 and ownership by a member of the current player's guild. No army is
        /// passed.
        /// </summary>
        public static void OpenForGuildMember(MapCell a)
        {
            if ((a.Type == 8) && a.IsOwnedByGuildMember(Player.Current))
            {
                MainScene.SetMapViewPosition(a.CenterMapLocation);
                ResourceScene.pendingCell = (MapCell) a.Clone();
                Mineria.GUI.SceneManager.NavigateTo("ResourceScene", "Splash_Scene");
            }
            else
            {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_NO_PERMISSION);
            }
        }

        public void FinishLoading()
        {
            this.HideLoading();
        }

        /// <summary>
        /// Same LoadingBar lookup as ReplayScene: it reads 0 without a bar, and a write is then
        /// dropped.
        /// </summary>
        public float Progress
        {
            get
            {
                LoadingBar componentInChildren = base.GetComponentInChildren<LoadingBar>();
                float num;
                if (componentInChildren != null)
                {
                    num = componentInChildren.Progress;
                }
                else
                {
                    num = 0f;
                }
                return num;
            }
            set
            {
                LoadingBar componentInChildren = base.GetComponentInChildren<LoadingBar>();
                if (componentInChildren != null)
                {
                    componentInChildren.Progress = value;
                }
            }
        }

        /// <summary>
        /// Start sets 0.3 and LoadCity raises it to 1.
        /// </summary>
        public float Target
        {
            get
            {
                LoadingBar componentInChildren = base.GetComponentInChildren<LoadingBar>();
                float num;
                if (componentInChildren != null)
                {
                    num = componentInChildren.Target;
                }
                else
                {
                    num = 0f;
                }
                return num;
            }
            set
            {
                LoadingBar componentInChildren = base.GetComponentInChildren<LoadingBar>();
                if (componentInChildren != null)
                {
                    componentInChildren.Target = value;
                }
            }
        }

        /// <summary>
        /// Forwards to the FullScreenEffect found in Start, so it only works after Start.
        /// </summary>
        public UIDialog.FullScreenEffect Effect
        {
            get
            {
                return this.fullScreenEffect.Effect;
            }
            set
            {
                this.fullScreenEffect.Effect = value;
            }
        }

        /// <summary>
        /// Clears the main city's selected building. With a pending cell, it requests the cell's
        /// city and OnCellLoaded continues; without one, it returns at once.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            this.fullScreenEffect = UnityEngine.Object.FindObjectOfType<FullScreenEffect>();
            GameViewHelper.SetRootObject(MineriaExtensions.FindChildByName(this, "BMN"));
            Player.Current.MainCity.SelectedBuilding = null;
            this.Progress = 0f;
            this.Target = 0.3f;
            if (pendingCell != null)
            {
                this.cell = pendingCell;
                this.army = pendingArmy;
                ResourceScene.pendingCell = null;
                ResourceScene.pendingArmy = null;
                // The continent ID, X and Y are carried in the request's PlayerName, Season and
                // Count fields.
                new RemoteDataRequestHandler().WithRequest(new LordInfoRequest {
                    PlayerName = this.cell.Continent.Id,
                    Season = this.cell.X,
                    Count = this.cell.Y
                }).SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(this.OnCellLoaded));
            }
            else
            {
                UpdateManager.BeginInvoke(new Action(ResourceScene.ReturnWithoutCell));
            }
        }

        /// <summary>
        /// Releases what LoadCity created. ResourceHelper.DestroyAndClear nulls each field.
        /// </summary>
        protected override void _DisposeInternal()
        {
            ResourceHelper.DestroyAndClear<GuildNexusPreview>(ref this.guildNexusPreview);
            ResourceHelper.DestroyAndClear<ModelVariant>(ref this.background);
            ResourceHelper.DestroyAndClear<CityCameraController>(ref this.battleCamera);
            ResourceHelper.DestroyAndClear<BuildingDragController>(ref this.dragController);
            ResourceHelper.DestroyAndClear<CombatEffectsManager>(ref this.combatEffects);
            ResourceHelper.DestroyAndClear<CityObjectsController>(ref this.cityObjects);
            ResourceHelper.DestroyAndClear<CityPanel>(ref this.cityPanel);
            base._DisposeInternal();
        }

        /// <summary>
        /// Runs over three frames like ReplayScene.LoadReplay. It needs city, which OnCellLoaded
        /// sets before starting it.
        /// </summary>
        private IEnumerator LoadCity()
        {
            this.coordsLabel = this.GetChild<UILabel>("BS_GrabUI", "ToolBar");
            this.coordsLabel.text = this.cell.Coords;
            this.GetEventListener("BS_Back").onClick = new UIEventListener.VoidDelegate(ResourceScene.OnBackClicked);
            this.Progress = 0.2f;
            yield return null;

            this.background = new ModelVariant(this.ViewRoot, this.city.Background);
            // The last argument is city.Size divided by 90. For example, a size of 1800 gives 20.
            this.battleCamera = new CityCameraController(this.ViewCamera, this.ViewCamera.GetChild<Camera>("BV_ReplayCamera"), this.background.GetInstance(), this.city.Size / 90f);
            this.dragController = new BuildingDragController(this.city, this.ViewCamera.GetChild<Camera>("BV_ReplayCamera"));
            this.Progress = 0.3f;
            this.Target = 1f;
            yield return null;

            GameObject cellRoot = this.GetChild("UI_Root");
            // The city is put into Preview state and given the army before CombatEffectsManager
            // and CityObjectsController are built from it.
            this.city.state = CityBase.CityState.Preview;
            this.city.army = this.army;
            this.combatEffects = new CombatEffectsManager(this.city);
            this.cityObjects = new CityObjectsController(this.city, null, this.ViewRoot, this, null);
            // The guild nexus preview shows only with an army; without one its panel is hidden.
            if (this.army != null)
            {
                this.guildNexusPreview = new GuildNexusPreview(new ArmyViewModel(this.army, Player.Current), cellRoot.GetChild("BS_GuildNexus"));
                this.guildNexusPreview.HideCloseButton(false);
            }
            else
            {
                cellRoot.GetChild("BS_GuildNexus").SetActive(false);
            }
            // Type 8 cells with guild info show the guild card and temple panel instead of
            // CityPanel, and hide the nexus panel even when an army was given.
            if ((this.cell.Type == 8) && (Player.Current.GuildInfo != null))
            {
                this.guildInfoCard = new GuildInfoCard(cellRoot.GetChild("BS_Summary"));
                this.guildInfoCard.SetGuildInfo(Player.Current.GuildInfo);
                cellRoot.GetChild("BS_GuildNexus").SetActive(false);
                GameObject child = this.GetChild("UI_Root", "BS_Temple");
                long val = Troop.CalculateUnitCount(this.city.troops);
                child.GetChild<UILabel>("Bg", "Current").text = val.ToString("N0");
                // The fill is troops over the temple cap. For example, 1500 of 6000 gives 0.25.
                child.GetChild<UISlider>("Bg").value = ((float) val) / ((float) this.cell.Info.TempleTroopCap);
                child.GetChild<UILabel>("Bg", "Max").text = TextHelper.FormatLocalized("/ {0}", new object[] { this.cell.Info.TempleTroopCap });
                child.SetActive(true);
                // The Fort row shows only for a positive cap, so its division never uses a zero
                // cap. Otherwise the row is hidden.
                if (this.city.FortressSkeletonCap > 0L)
                {
                    val = this.city.TotalStationedSkeletion;
                    child.GetChild<UILabel>("Fort", "Current").text = val.ToString("N0");
                    child.GetChild<UISlider>("Fort").value = ((float) val) / ((float) this.city.FortressSkeletonCap);
                    child.GetChild<UILabel>("Fort", "Max").text = TextHelper.FormatLocalized("/ {0}", new object[] { this.city.FortressSkeletonCap });
                }
                else
                {
                    child.GetChild("Fort").SetActive(false);
                }
            }
            else
            {
                this.cityPanel = new CityPanel(Player.Current, cellRoot);
            }
            WidgetLayoutHelper.SetAnchorUpdateMode(this.gameObject, UIRect.AnchorUpdate.OnEnable);
        }

        /// <summary>
        /// Success with a non-null Route starts LoadCity. Resource info is copied in only when the
        /// reply's cell is a resource.
        /// </summary>
        private void OnCellLoaded(MapCellResponse2 a, ManagedSocket b)
        {
            if (BaseResponse.SUCCESS(a) && (a.Route != null))
            {
                this.city = a.Route;
                if ((a.Cell != null) && a.Cell.IsResource)
                {
                    this.city.resourceInfo = a.Cell.Resource;
                }
                base.StartCoroutine(this.LoadCity());
            }
            else
            {
                // The default message comes from the string table. A server error in the reply
                // replaces it.
                string message = Localization.Get(StringTable.Get(-474697107));
                if ((a != null) && (a.Error != null))
                {
                    message = ErrorCodes.GetErrorMessage(a.Error);
                }
                ConfirmDialog2 dialog = ConfirmDialog2.CreateConfirmDialog(Localization.Get("Dialog_Error"), message);
                dialog.OnDialogClosed += ResourceScene.OnErrorDialogClosed;
                this.MoveDialogOverLoading(dialog);
            }
        }

        /// <summary>
        /// The back button, a missing cell and a closed error dialog all end in
        /// GameViewHelper.RunStartupAction.
        /// </summary>
        private static void OnBackClicked(GameObject a)
        {
            GameViewHelper.RunStartupAction();
        }

        private static void ReturnWithoutCell()
        {
            GameViewHelper.RunStartupAction();
        }

        /// <summary>
        /// The return is deferred through UpdateManager, out of the dialog's close event.
        /// </summary>
        private static void OnErrorDialogClosed(UIDialog a)
        {
            UpdateManager.BeginInvoke(new Action(ResourceScene.ReturnAfterError));
        }

        private static void ReturnAfterError()
        {
            GameViewHelper.RunStartupAction();
        }
    }

    public sealed class SplashScene : BaseScene
    {
        /// <summary>
        /// pendingPlayer is set by OpenWithPlayer and swapped in by ContinueToHome. navigating
        /// stops ShowSplashIfIdle from starting a second navigation.
        /// </summary>
        private static Player pendingPlayer;
        private static bool navigating;

        public static bool IsNavigating()
        {
            return navigating;
        }

        public static void SetNavigating(bool a)
        {
            navigating = a;
        }

        /// <summary>
        /// True only when the current scene is neither HomeScene nor SplashScene, no navigation is
        /// under way, and focus returned less than 3 seconds ago. For example, 1.2 seconds after
        /// regaining focus in ReplayScene it is true; after 5 seconds it is false.
        /// </summary>
        public static bool ShouldShowSplash()
        {
            return (((!(Mineria.GUI.SceneManager.CurrentScene is HomeScene) && !(Mineria.GUI.SceneManager.CurrentScene is SplashScene)) && !SplashScene.IsNavigating()) && ((DateTime.UtcNow - ApplicationEvent.GetFocusGainedUtc()).TotalSeconds < 3.0));
        }

        /// <summary>
        /// Clears the flag first, so this always navigates, even if an earlier navigation left the
        /// flag set.
        /// </summary>
        public static void ReturnToSplash()
        {
            SplashScene.SetNavigating(false);
            ShowSplashIfIdle();
        }

        /// <summary>
        /// The flag is set before navigating, so repeated calls lead to one navigation until
        /// something clears it.
        /// </summary>
        public static void ShowSplashIfIdle()
        {
            if (!SplashScene.IsNavigating())
            {
                SplashScene.SetNavigating(true);
                Mineria.GUI.SceneManager.NavigateTo("Main_Scene", "Splash_Scene");
            }
        }

        /// <summary>
        /// Clears the saved push registration ID and keeps the player for ContinueToHome, which
        /// makes it current.
        /// </summary>
        public static void OpenWithPlayer(Player a)
        {
            PushNotificationService.SaveRegistrationId(null);
            pendingPlayer = a;
            Mineria.GUI.SceneManager.NavigateTo("Main_Scene", "Splash_Scene");
        }

        /// <summary>
        /// Drops every socket, unpauses UpdateManager and turns offline mode off. ContinueToHome
        /// then runs after a delay of 1.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            GameViewHelper.SetRootObject(MineriaExtensions.FindChildByName(this, "BMN"));
            ManagedSocket.RemoveAll(true);
            Mineria.Utils.UpdateManager.IsPaused = false;
            GameSettings.isOfflineMode = false;
            this.BeginInvoke(new Action(SplashScene.ContinueToHome), 1f);
        }

        /// <summary>
        /// Per-player state (reports, mail, marks, world and guild chat) is cleared only when a
        /// pending player replaces an existing one. Home_Scene loads either way.
        /// </summary>
        private static void ContinueToHome()
        {
            if (pendingPlayer != null)
            {
                if (Player.Current != null)
                {
                    ReportInbox.ClearInstance();
                    MailBox.ClearSavedState();
                    MarkCollection.Reset();
                    ChatMessage.WorldChat.Clear();
                    ChatMessage.GuildChatOrigin.Clear();
                }
                Player.Current = pendingPlayer;
                pendingPlayer = null;
            }
            Mineria.GUI.SceneManager.NavigateTo("Home_Scene");
        }
    }
}
