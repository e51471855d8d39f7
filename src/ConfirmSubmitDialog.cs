public sealed partial class ConfirmSubmitDialog : TwoInputDialog
{
   public ConfirmSubmitDialog() : base()
   {
   }

   #region Overrides

   /// <summary>
   /// Sends request 161 with the player session, both input values and the device id, then closes
   /// this dialog at once while a blocking dialog stays up.
   /// </summary>
   protected override void OnConfirmed()
   {
      var context = new SubmitContext();
      // The blocker is kept in the context so the callback can close it after this dialog is gone.
      context.blocker = BlockingDialog.CreateBlockingDialog();

      // Only the deferred handler is registered: the context's OnResponse gets every response.
      new ServerRequest161()
      .WithRequest(new PlayerActionRequest() {
                                               Session = Player.Current.Id,
                                               Title = primaryInput.GetInput().value,
                                               Locale = secondaryInput.GetInput().value,
                                               Key = AppEnvironment.GetDeviceId()
                                            })
      .SetDeferredHandler(new ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback(context.OnResponse));

      // Closing does not wait for the request; the context's callback runs later.
      CloseDialog();
   }
   #endregion

   #region Static Methods

   /// <summary>
   /// Builds the confirm dialog under the root object from localized strings and the player's
   /// secondaryId, and makes its content visible.
   /// </summary>
   public static ConfirmSubmitDialog CreateSubmitDialog()
   {
      var dlg = CreateDialog<ConfirmSubmitDialog>(GameViewHelper.GetRootObject(), "MsgboxZtWindow",
                                  Localization.Get("GUILD_BUILD_QUICK"),
                                  Localization.Get("GUILD_QUICK_BUILD_CONFIRM"),
                                  Localization.Get("GUILD_BUILD_QUICK"), Player.Current.secondaryId);

      dlg.SetContentVisible(true);

      return dlg;
   }
   #endregion

   private sealed partial class SubmitContext
   {
      internal BlockingDialog blocker;

      /// <summary>
      /// Closes the blocker whatever the response holds; the response itself is not read.
      /// </summary>
      internal void OnResponse(CityOverviewResponse response, ManagedSocket socket)
      {
         blocker.CloseDialog();
      }
   }
}
