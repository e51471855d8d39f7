/*
 * A MonoBehaviour kept across scene loads that handles Unity application lifecycle callbacks:
 * start-up initialisation, the Escape-key quit prompt, and focus, pause and quit handling. The
 * static focus flag and idle-suspended flag together decide whether ManagedSocket pings are
 * suspended, and they are recomputed whenever either changes. Gaining focus records a UTC
 * timestamp and refreshes several services; pausing and quitting save preferences and flush
 * dialogs, and quitting also releases managers.
 */
using Mineria.GUI;
using Mineria.HumanInput;
using Mineria.Network;
using Mineria.Utils;
using SH.GUI.Dialog;
using SH.Scene;
using System;
using UnityEngine;

namespace SH.Controller
{
    public sealed class ApplicationEvent : MonoBehaviour
    {
        private PendingTransactionChecker m_pendingTransactions;

        /// <summary>
        /// Holds the default DateTime until the first focus gain.
        /// </summary>
        private static DateTime m_kDateTime; // last time app gained focus

        private static bool m_fFocused = false;
        private static bool m_fIdleSuspended = false;

        /// <summary>
        /// Static fields hold the registered delegates for the lifetime of the app.
        /// </summary>
        private static DialogManager.LifecycleHandler m_dlgtLifecycle;
        private static ConfirmDialog2.DialogCallback m_dlgtAppQuitResponse;

        public static DateTime GetFocusGainedUtc()
        {
            return m_kDateTime;
        }

        public static bool IsFocused()
        {
            return m_fFocused;
        }

        /// <summary>
        /// Suspending raises the idle threshold to 1800 seconds. Resuming resets idle detection
        /// before restoring the configured threshold, so time spent suspended does not count as
        /// idle.
        /// </summary>
        public static void SetIdleSuspended(bool fSuspend)
        {
            if (fSuspend)
            {
                TouchGestureListener.IdleThreshold = 1800f;
            }
            else
            {
                TouchGestureListener.ResetIdleDetection();
                TouchGestureListener.IdleThreshold = GameSettings2.Current.IdleThresholdSeconds;
            }

            m_fIdleSuspended = fSuspend;
            UpdateIdleDetection();
            DebugLog.LogWarning(StringTable.Get(-474620579), new object[] { TouchGestureListener.IdleThreshold });
        }

        private static void UpdateIdleDetection()
        {
            SetIdleDetectionState(m_fFocused);
        }

        /// <summary>
        /// Pings are suspended only while inactive and not idle-suspended; being active, or being
        /// idle-suspended, keeps them running.
        /// </summary>
        private static void SetIdleDetectionState(bool fActive)
        {
            ManagedSocket.SetPingSuspended(!fActive && !m_fIdleSuspended);
            DebugLog.LogWarning(StringTable.Get(-474620644), new object[] { ManagedSocket.IsPingSuspended() });
        }

        #region MonoBehaviour Callbacks
        void Start()
        {
            // Keeps this object, and so these callbacks, alive across scene loads.
            DontDestroyOnLoad(this.gameObject);

            FPSController.SwitchToLowFPS();
            ResourceHelper.CachedSceneId = AppEnvironment.GetMainThreadId();
            UIDialog.DialogShadowPrefabPath = "Windows/UIDialogShadow_2";

            LocalizationLanguage.Initialize();

            ManagedSocket.AddErrorHandler(new ManagedSocket.ErrorHandler(this.onServerError));

            DialogManager dialogManager = DialogManager.GetInstance();
            m_dlgtLifecycle = new DialogManager.LifecycleHandler(onAppQuitResponse);
            dialogManager.RegisterLifecycleHandler(m_dlgtLifecycle);
            m_pendingTransactions = new PendingTransactionChecker();
            GameSettings.ReapplyBatteryOption();
        }
        private void onGameCenterRequest(string message)
        {
            switch (message)
            {
                case TimeController.REINITIALIZE_COMMAND:
                    GameCenterAuthenticator.Instance.AuthenticateIfEnabled(true);
                    break;

                default:
                    GameCenterAuthenticator.Instance.AuthenticateIfEnabled(false);
                    break;
            }
        }
        void Update()
        {
            // Ignored while FeatureFlags.IsEnabled() is true; open dialogs get the first chance to
            // consume the key.
            if (Input.GetKeyDown(KeyCode.Escape) && !FeatureFlags.IsEnabled())
            {
                bool fProcessed = UIDialog.HandleBackButton();
                if (!fProcessed)
                {
                    // The back button is enabled while the quit prompt is shown, and the captured
                    // previous state is restored when the prompt closes.
                    bool fPrevState = UIDialog.DisableBackButton;
                    UIDialog.DisableBackButton = false;

                    var dialog = ConfirmDialog2.CreateConfirmDialog(Localization.Get("App.Quit.Title"), Localization.Get("App.Quit.Message"));
                    dialog.ShowPrompt();

                    var handler = new ConfirmDialog2.DialogCallback(onApplicationQuit);
                    m_dlgtAppQuitResponse = handler;
                    dialog.AddSelectionHandler(handler);
                    dialog.OnDialogClosed += delegate { UIDialog.DisableBackButton = fPrevState; }; // callback
                }
            }
        }
        void OnApplicationFocus(bool fState)
        {
            PlayerPrefs.Save();
            m_fFocused = fState;
            // Runs after m_fFocused is updated, so ping suspension follows the new focus state.
            UpdateIdleDetection();

            if (fState)
            {
                m_kDateTime = DateTime.UtcNow;
                PushNotificationService.ClearNotifications();
                TouchGestureListener.ResetIdleDetection();

                // While updates are paused a splash may be shown; otherwise all sockets are pinged
                // right away.
                if (UpdateManager.IsPaused) SplashScene.ShowSplashIfIdle();
                else ManagedSocket.PingAll();
                HelpshiftService.Hide();
                RatingDialog.CheckRatingRewards();
                ShopDialog.CheckPayPalTransactions();
            }
            else
            {
                PushNotificationService.RefreshNotifications();
            }

            ELANManager.setForeground(fState);
        }
        void OnApplicationPause(bool fState)
        {
            // Note: 2017.04.19 - for some reason, mobile devices are no longer saving settings
            //                    when exiting the app, so we force it by calling save game here
            PlayerPrefs.Save();
            // Uses the pause state directly rather than m_fFocused: pausing suspends pings unless
            // idle detection is suspended.
            SetIdleDetectionState(!fState);
            DialogManager.GetInstance().Flush();

            AnalyticsTracker2.GetInstance().TrackMeasurements(ManagedSocket.LatencyStats().Min, ManagedSocket.LatencyStats().Max, ManagedSocket.LatencyStats().AverageRoundTrip);
        }
        void OnApplicationQuit()
        {
            PlayerPrefs.Save();
            m_fFocused = false;
            DialogManager.GetInstance().Flush();
            PushNotificationService.RefreshNotifications();

            // Dialogs were flushed above before DialogManager is shut down, and the
            // pending-transaction checker is released last.
            SceneManager.RegisterCurrent(null);
            ManagedSocket.RemoveAll(true);
            ContinentManager.Release();
            DialogManager.Shutdown();
            PurchaseManager.DestroyInstance();
            ResourceHelper.DestroyAndClear<PendingTransactionChecker>(ref m_pendingTransactions);
        }
        #endregion

        private void onServerError(ErrorMessage msg)
        {
            // The error dialog is shown through the deferred BeginInvoke path rather than inside
            // the socket callback.
            this.BeginInvoke(delegate { MessageDialog2.ShowErrorMessage(msg); });
        }
        private static void onAppQuitResponse(BaseResponse r)
        {
            ResponseHandler.OnQuit();
        }
        private static void onApplicationQuit(int nResult)
        {
            // Only result 0 quits the application; any other selection leaves it running.
            if (nResult == 0)
            {
                Application.Quit();
            }
        }
    } // ApplicationEvent
} // SH.Controller
