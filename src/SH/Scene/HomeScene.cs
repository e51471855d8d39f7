/*
 * Runs the startup screen. Start sets up idle logout, audio, the build label and the loading bar,
 * then starts the RunStartup coroutine. RunStartup downloads the server status, the game config
 * and the maintenance data in one batch, and it stops early if a continent is under maintenance.
 * Otherwise it hands off to a StartupController, whose progress callbacks drive the loading bar
 * and whose state callback moves on to the "Layout" scene. That move is delayed so the screen
 * stays up for at least 3.5 seconds after Start.
 */
using Mineria.Data;
using Mineria.GUI;
using Mineria.HumanInput;
using Mineria.Network;
using Mineria.Utils;
using UnityEngine;

namespace SH.Scene {
	public sealed partial class HomeScene : BaseScene {
		private GUI.Control.LoadingBar loadingBar;
		/// <summary>
		/// Set in Start and read by GoToNextScene to work out how much of the minimum display time
		/// is left.
		/// </summary>
		private System.DateTime startTime;

		private StartupController startupController;

		public HomeScene() {
		}

		//Init
		protected override void Start() {
			TrackingEvent.TrackEvent("Home");
			SplashScene.SetNavigating(false);

			base.Start();

			AnalyticsTracker2.GetInstance().TrackLoadingStarted();
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			Mineria.Audio.AudioManager.SyncAudioSetting();
			Mineria.Audio.AudioManager.PlaySound("Open");
			TouchGestureListener.ManualIdleDetection = true;
			TouchGestureListener.ResetIdleDetection();
			// The game config may only be downloaded later in RunStartup, so before it exists a
			// 300-second threshold is used.
			TouchGestureListener.IdleThreshold = GameSettings2.Current == null ? 300f : GameSettings2.Current.IdleThresholdSeconds;
			// The callback removes itself before showing the dialog, so one idle period shows the
			// logout dialog once.
			TouchGestureListener.IdleCallback = () => {
				TouchGestureListener.IdleCallback = null;
				SupportTicketHelper.ShowSupportDialog(Localization.Get("ls_idle_log_out_title"), Localization.Get("ls_idle_log_out_content"), SplashScene.ShouldShowSplash(), false);
			};
			GameViewHelper.SetRootObject(this.FindChildByName("OverlayUI"));
			BattleSceneEntry.battleStarted = false;

			loadingBar = this.FindChildComponentByName<GUI.Control.LoadingBar>("LoadingBar");
			startTime = System.DateTime.UtcNow;
			this.GetChild<UILabel>("BuildVersion/ReleaseDate").text = string.Format(Localization.Get("ls_bld_ver"), GameSettings.BuildVersion);

			HideLoading();
			StartCoroutine(RunStartup());
		}

		//Start
		private System.Collections.IEnumerator RunStartup() {
			this.OnStartupProgress(0f, 0.2f);

			ResourceDownloader loader = new ResourceDownloader();
			// A server URL that is not an IP address is resolved through the status service, and
			// OnServerStatusReceived replaces it with the first address returned.
			if (!ServerStatusFetcher.IsValidIpAddress(ServerSettings.GetServerUrl())) {
				ServerStatusFetcher fetcher = new ServerStatusFetcher("TMIUH");
				loader.Enqueue(fetcher.BuildUrl(ServerSettings.GetServerUrl()), OnServerStatusReceived);
			}
			if (GameSettings2.Current == null) {
				loader.Enqueue(GameSettings.GAME_CONFIG_URL, OnGameConfigReceived);
			}
			loader.Enqueue(GameSettings.MAINTENANCE_STATUS_URL, OnMaintenanceStatusReceived);
			// Waits for every queued download, with 5000 passed to the downloader as its limit.
			yield return loader.Run(5000);

			// Still not an IP address here means the status gave no address, so the saved server
			// is restored.
			if (!ServerStatusFetcher.IsValidIpAddress(ServerSettings.GetServerUrl())) {
				ServerSettings.SetServerUrl(ServerSettings.LoadSavedServer());
			}

			// A continent under maintenance ends startup here, before any StartupController is
			// made.
			if (Player.Current != null) {
				Continent c = Player.Current.ContinentUnderMaintenance;
				if (c != null && c.IsUnderMaintenance) {
					StartupController.ShowContinentMaintenance(c);
					yield break;
				}
			}

			startupController = new StartupController();
			startupController.AddProgressListener(OnStartupProgress);
			startupController.AddStateListener(OnStartupFinished);
			// The flag passed to Start is true only when the tutorial stage equals 6.
			startupController.Start(TutorialDialog.GetTutorialStage() == 6);

			yield break;
		}
		private void OnStartupFinished(bool finished) {
			AnalyticsTracker2.GetInstance().TrackLoadingFinished();
			GoToNextScene();
		}
		private void OnStartupProgress(float progress, float target) {
			// Progress can arrive after the scene is disposed, and this guard keeps it from
			// writing to the loading bar then.
			if (!_isDisposed) {
				loadingBar.Progress = progress;
				loadingBar.Target = target;
			}
		}

		private void GoToNextScene() {
			PendingTransactionChecker.ResetCheckFlag();
			// Delay is max(0, 3.5 − elapsed seconds since Start); for example, 1.2 s elapsed gives
			// 2.3 s, and 5 s elapsed gives 0.
			UpdateManager.BeginInvoke(() => {
				Mineria.Audio.AudioManager.PlayMusic("Open");
				SceneManager.NavigateTo("Layout");
			}, UnityEngine.Mathf.Max(0f, 3.5f - (float)(System.DateTime.UtcNow - startTime).TotalSeconds));
		}

		/// <summary>
		/// The status names the addresses of the host; the first one is taken, so that the saved
		/// server is not restored over it.
		/// </summary>
		private void OnServerStatusReceived(string text) {
			ServerStatus status = JsonHelper.DeserializeGeneric<ServerStatus>(text);
			// A null status or an empty address list leaves the URL unchanged, so RunStartup later
			// falls back to the saved server.
			if (status != null && status.Ips != null && status.Ips.Length > 0) {
				ServerSettings.SetServerUrl(status.Ips[0]);
			}
		}

		private void OnGameConfigReceived(string text) {
			GameSettings2.Current = JsonHelper.DeserializeGeneric<GameSettings2>(text);
		}

		private void OnMaintenanceStatusReceived(string text) {
			CatalogData.Current = JsonHelper.DeserializeGeneric<CatalogData>(text);
		}

		protected override void _DisposeInternal() {
			// Null when RunStartup ended at the maintenance check or never got that far.
			if (startupController != null) {
				startupController.RemoveStateListener(OnStartupFinished);
				startupController.RemoveProgressListener(OnStartupProgress);

				ResourceHelper.DestroyAndClear<StartupController>(ref startupController);
			}

			base._DisposeInternal();
		}
		/// <summary>
		/// Refresh does nothing here.
		/// </summary>
		public sealed class HomeSceneStub : IRefreshable2 {
			public HomeSceneStub() {
			}

			public void Refresh() {
			}
		}
	}
}
