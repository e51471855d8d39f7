/*
 * Shows a blocking error dialog that pauses the game's updates and, once closed, resumes them and
 * returns to the splash screen. With the alternate choice enabled the dialog has two buttons. The
 * first starts a coroutine that uploads a support ticket and then opens an external URL carrying
 * the ticket's status path.
 */
using Mineria.GUI;
using Mineria.Utils;
using SH.GUI.Dialog;
using SH.Scene;
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Client crash handler.
/// </summary>
public sealed partial class SupportTicketHelper
{
  public static void ShowSupportDialog(string title, string message, bool gotoSplash, bool hasAlternateChoice)
  {
    SupportDialogOptions lOptions = new SupportDialogOptions();
    lOptions.showBrowserButton = hasAlternateChoice;
    // When updates are already paused the whole call is ignored, so a second request while a
    // dialog is up shows nothing.
    if (!UpdateManager.IsPaused)
    {
      // Sockets, light-dismiss dialogs and any open WebDialog are cleared before either branch.
      ManagedSocket.RemoveAll(true);
      UIDialog.ClearLightDismissDialogs();
      UIDialog.CloseDialogOfType(typeof(WebDialog));

      // The splash branch does not pause updates and shows no dialog.
      if (gotoSplash)
      {
        SplashScene.ShowSplashIfIdle();
      }
      else
      {
        SupportDialogContext lContext = new SupportDialogContext();
        lContext.options = lOptions;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        UpdateManager.IsPaused = true;
        lContext.dialog = null;
        if(lOptions.showBrowserButton)
        {
          // Button order matters: index 0 is the crash-report button checked in OnButtonPressed,
          // and index 1 is the primary one.
          lContext.dialog = ConfirmDialog2.CreateDialog(GameViewHelper.GetRootObject(), title, message, 
                            new BadgeControl.BadgeOptions[] { BadgeControl.CreateOption(Localization.Get("BTN_CrashResort"), BadgeControl.BadgeKind.Secondary),
                                                        BadgeControl.CreateOption(Localization.Get("CanNotReconnet_SDK"), BadgeControl.BadgeKind.Primary) }, 
                            UIDialog.BackgroundMode.BlockedAndTopLevel);
        }
        else
        {
          lContext.dialog = ConfirmDialog2.CreateDialog(GameViewHelper.GetRootObject(), title, message, 
                                       BadgeControl.CreateOptions( new string[] { Localization.Get("CanNotReconnet_SDK") }, BadgeControl.BadgeKind.Primary), 
                                       UIDialog.BackgroundMode.BlockedAndTopLevel);
        }
        
        // Back navigation and dismissal are turned off for this dialog.
        lContext.dialog.IsBackLocked = true;
        lContext.dialog.IsDismissable = false;
        lContext.dialog.AddSelectionHandler(new ConfirmDialog2.DialogCallback(lContext.OnButtonPressed));
        // OnSupportDialogClosed undoes the pause set above and goes to the splash screen.
        lContext.dialog.OnDialogClosed += new Mineria.GUI.UIDialog.OnDialogClosedHandler(OnSupportDialogClosed);
      }
    }
  }
  static void OnSupportDialogClosed(Mineria.GUI.UIDialog dialog)
  {
      UpdateManager.IsPaused = false;
      SplashScene.ShowSplashIfIdle();
  }

  /// <summary>
  /// Submits the ticket.
  /// </summary>
  /// <returns>The ticket.</returns>
  static IEnumerator SubmitTicket()
  {
    // The blocking dialog stays up until the upload yields, whether or not it succeeded.
    var lShell = BlockingDialog.CreateBlockingDialog();
    // A fresh GUID names the ticket and is also formatted into the status path passed as backUrl.
    var wSessionID = System.Guid.NewGuid().ToString();
    var wPayload = new SupportTicketPayload();
    wPayload.TicketId = wSessionID;
    wPayload.Locale = AppEnvironment.GetDeviceId();
    wPayload.PlayerId = Player.Current == null ? null : Player.Current.Id;
    wPayload.Device = DeviceInfo.Collect();
    wPayload.Diagnostics = DebugLog.ReadRecent(100);
    var wFormData = new WWWForm();
    // The whole payload travels base64-encoded in the single form field J.
    wFormData.AddField("J", JsonSerializer.SerializeToBase64<SupportTicketPayload>(wPayload, "<ENCODING_KEY>"));
    var wConnection = new WWW(ServerSettings.BuildSupportUrl(), wFormData);
    yield return wConnection;
    lShell.CloseDialog();
    string wServiceStatusPath = TextHelper.FormatLocalized(StringTable.igx(-474670425), wSessionID);
    Application.OpenURL(string.Format("asdk://{0}?backUrl={1}", System.Uri.EscapeDataString(Localization.Get("BTN_CrashResort")), System.Uri.EscapeDataString(wServiceStatusPath)));
  }

  private sealed class SupportDialogOptions
  {
    internal bool showBrowserButton;
  }

  private sealed partial class SupportDialogContext
  {
    internal ConfirmDialog2 dialog;
    internal SupportDialogOptions options;

    /// <summary>
    /// The first of two buttons files a support ticket; any other choice only closes.
    /// </summary>
    internal void OnButtonPressed(int index)
    {
      // Index 0 files a ticket only in the two-button layout; in the one-button layout the same
      // index does nothing here.
      if (options.showBrowserButton && index == 0)
      {
        UpdateManager.BeginCoroutine(SubmitTicket());
      }
    }
  }

  private sealed class SupportTicketPayload
  {
    [StringKey("A")]
    public string TicketId;
    [StringKey("B")]
    public string PlayerId;
    [StringKey("C")]
    public string Locale;
    [StringKey("D")]
    public DeviceInfo Device;
    [StringKey("E")]
    public string Diagnostics;
  }
}
