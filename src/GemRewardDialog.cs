/*
 * Shows a reward dialog whose button grants a flag bit and gems at once, then sends a request. A
 * successful reply opens a notice whose closing may lead to a rating dialog. A failed reply takes
 * the grant back.
 */
using System;
using Mineria.GUI;
using Mineria.Network;
using UnityEngine;

public sealed class GemRewardDialog : DialogBase {
	private void SetupContent() {
		this.SetMessage( TextHelper.FormatLocalized( (String)"Received Reward By {0} Connecting {1}.", new object[] { Player.Current.Name, GameSettings2.Current.WeekdayCount } ) );
		this._actionButton.gameObject.SetActive( true );
		this._actionButton.GetEventListener().onClick = new UIEventListener.VoidDelegate( this.OnClaimClicked );
	}

	public static GemRewardDialog Show() {
		GemRewardDialog dialog = CreateDialog<GemRewardDialog>( GameViewHelper.GetRootObject(), "lC_FB_FACEBOOK_CONNECT" );
		dialog.SetupContent();
		return dialog;
	}

	private void OnClaimClicked(
		UnityEngine.GameObject sender
	) {
		this.CloseDialog();
		// Bit 512 and MaxMessageQueue gems are applied before the server replies; OnRewardResponse
		// removes both again if the reply fails.
		Player.Current.UserFlag |= 512;
		Player.Current.Gem += GameSettings2.Current.MaxMessageQueue;
		// The reward result is read from the deferred handler chain, which this class appends to.
		ServerRequest<BaseRequest, BaseResponse> request = new GenericRequest().WithRequest( new BaseRequest() );
		ServerRequest<BaseRequest, BaseResponse>.ResponseCallback handler = request.GetDeferredHandler();
		request.SetDeferredHandler( (ServerRequest<BaseRequest, BaseResponse>.ResponseCallback)Delegate.Combine( handler, new ServerRequest<BaseRequest, BaseResponse>.ResponseCallback( OnRewardResponse ) ) );
	}

	private static void OnRewardResponse(
		BaseResponse  response,
		ManagedSocket socket
	) {
		if( BaseResponse.SUCCESS( response ) ) {
			PersistentNotificationDialog notice = PersistentNotificationDialog.CreateWithSprite( TextHelper.FormatLocalized( "lC_FB_REWARD_AVAILABLE_MSG", new object[] { GameSettings2.Current.MaxMessageQueue } ), "lC_FB_REWARD_AVAILABLE_TITLE" );
			notice.OnDialogClosed += new Mineria.GUI.UIDialog.OnDialogClosedHandler( OnRewardDialogClosed );
		}
		else {
			// Undoes the grant by clearing the same bit and subtracting MaxMessageQueue as read at
			// reply time, so the amount matches only if that setting has not changed in the
			// meantime.
			Player.Current.UserFlag &= ~512;
			Player.Current.Gem -= GameSettings2.Current.MaxMessageQueue;
		}
	}

	private static void OnRewardDialogClosed(
		Mineria.GUI.UIDialog dialog
	) {
		// A RatingReviewDialog is opened only if none is already open, so repeated closes do not
		// stack copies.
		if( Mineria.GUI.UIDialog.GetFirstDialogOfType( typeof( SH.GUI.Dialog.RatingReviewDialog ) ) == null ) {
			SH.GUI.Dialog.RatingReviewDialog.Show();
		}
	}

}
