/*
 * Shows a one-button popup anchored to a rectangle for a target player. Pressing the button opens
 * a confirm dialog. On result 0, a blocking dialog appears and a PlayerActionRequest is sent with
 * the target's id, the device id and collected device info. The response handler closes the
 * blocking dialog. On success it opens the splash scene with the reply's player.
 */
using Mineria.GUI;
using Mineria.Utils;
using System;

public sealed partial class SpyOperationDialog : AnchoredPopupDialog
{
	private Player player;

	public SpyOperationDialog()
	{
		return;
	}

	protected void _InitializeDialog(UnityEngine.Rect anchor, Player target)
	{
		base._backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
		base._fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
		// Kept so that the confirm handler can build its request from this player later.
		this.player = target;
		AnchoredPopupDialog.ButtonSpec[] buttons = new AnchoredPopupDialog.ButtonSpec[] { new AnchoredPopupDialog.ButtonSpec { ObjectPath = StringTable.igx(-474624700), OnPressed = new Action(this.OnActionPressed) } };
		this.SetMessage(Localization.Get(StringTable.igx(-474624730)));
		this.LayoutPopup(anchor, AnchoredPopupDialog.CreateButtons(this.DialogObject, buttons), 16, 12, 20, 6, AnchoredPopupDialog.ArrowSide.CenterControls);
		return;
	}

	private void OnActionPressed()
	{
		// Picking a choice in this confirm dialog triggers OnConfirmResult.
		ConfirmDialog2.CreateAlternateDialog(Localization.Get(StringTable.igx(-474624757)), Localization.Get(StringTable.igx(-474624748))).AddSelectionHandler(new ConfirmDialog2.DialogCallback(this.OnConfirmResult));
		return;
	}

	public static SpyOperationDialog Open(UnityEngine.Rect anchor, Player target)
	{
		UIDialog dialog = UIDialog.CreateDialog<SpyOperationDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474624522), new object[] { anchor, target });
		return (SpyOperationDialog)dialog;
	}

	private void OnConfirmResult(int result)
	{
		// Only result 0 sends the request; any other result does nothing.
		if (result == 0)
		{
			SpyOperationDialog.ActionContext context = new SpyOperationDialog.ActionContext();
			// The context object keeps this blocking dialog so the response handler can close it
			// later.
			context.blockingDialog = BlockingDialog.CreateBlockingDialog();
			ServerRequest<PlayerActionRequest, CityOverviewResponse> request = new ApiClient().WithRequest(new PlayerActionRequest { Session = this.player.Id, Key = AppEnvironment.GetDeviceId(), Filter = DeviceInfo.Collect() });
			// Combines with the existing deferred handler instead of replacing it, so both run on
			// every response.
			request.SetDeferredHandler((ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback)Delegate.Combine(request.GetDeferredHandler(), new ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback(context.OnResponse)));
		}
		return;
	}

	private sealed partial class ActionContext
	{
		internal BlockingDialog blockingDialog;

		public ActionContext()
		{
			return;
		}

		/// <summary>
		/// The reply's player is the account switched to, as in the kingdom picker.
		/// </summary>
		internal void OnResponse(CityOverviewResponse response, ManagedSocket socket)
		{
			// Closed whether or not the response succeeds.
			blockingDialog.CloseDialog();
			if (Mineria.Network.BaseResponse.SUCCESS(response))
			{
				SH.Scene.SplashScene.OpenWithPlayer(response.Player);
			}
		}
	}
}
