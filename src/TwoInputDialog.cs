/*
 * Base for dialogs with two text inputs, each wrapped in an InputStatusIndicator that shows
 * Correct, Error or Verifying. _InitializeDialog must run before the other members, because it
 * creates both indicators and the content object. The first input's listener runs
 * CheckAvailability, which strips whitespace, applies a local filter and then asks the server,
 * with a SubmitContext carrying the input to the reply. The second input is only checked for being
 * empty, and the confirm control calls the subclass's OnConfirmed.
 */
using System;
using Mineria;
using Mineria.GUI;

public abstract partial class TwoInputDialog : UIDialog {
	protected InputStatusIndicator primaryInput;

	protected InputStatusIndicator secondaryInput;

	protected UnityEngine.GameObject contentObject;

	protected abstract void OnConfirmed();

	public  Boolean IsContentVisible() {
		return this.contentObject.activeSelf;
	}

	public  void SetContentVisible(
		Boolean visible
	) {
		// Showing the content hides the first input and copies its value into the Description
		// label; hiding the content brings the input back.
		this.contentObject.SetActive( visible );
		this.primaryInput.GetInput().gameObject.SetActive( !visible );
		if( visible ) {
			this.contentObject.GetChild<UILabel>( "Description" ).text = this.primaryInput.GetInput().value;
		}
	}

	protected  void _InitializeDialog(
		String title,
		String label,
		String description,
		String defaultValue
	) {
		this._backgroundMode = UIDialog.BackgroundMode.BlockedAndTapToDismiss;
		this.DialogObject.GetChild<UILabel>( "Background", "Header", "Label" ).text = title;
		this.DialogObject.GetChild<UILabel>( "Background", "Username" ).text = label;
		this.DialogObject.GetChild<UILabel>( "Background", "Authorisation", "Description" ).text = description;
		this.contentObject = this.DialogObject.GetChild( "Background", "Check" );
		this.primaryInput = new InputStatusIndicator( this.DialogObject.GetChild<UIInput>( "Background", "Input_Username" ) );
		// A null default becomes an empty string, and the state starts as Correct without any
		// server check.
		this.primaryInput.GetInput().value = (defaultValue != null ? defaultValue : String.Empty);
		this.primaryInput.SetState( InputStatusIndicator.IndicatorState.Correct );
		this.primaryInput.AddListener( new InputStatusIndicator.StateListener( this.CheckAvailability ) );
		this.secondaryInput = new InputStatusIndicator( this.DialogObject.GetChild<UIInput>( "Background", "Input_Password" ) );
		this.secondaryInput.AddListener( delegate(InputStatusIndicator input) {
			// An empty second input shows Error, and anything else shows Correct.
			input.SetState( String.IsNullOrEmpty( input.GetInput().value ) ? InputStatusIndicator.IndicatorState.Error : InputStatusIndicator.IndicatorState.Correct );
		} );
		this.DialogObject.GetChild( "Background", "Authorisation" ).GetEventListener().onClick = new UIEventListener.VoidDelegate( this.OnConfirmClicked );
	}

	private void CheckAvailability(
		InputStatusIndicator input
	) {
		SubmitContext context = new SubmitContext();
		context.input = input;
		context.dialog = this;
		// An empty value goes straight to Error without a request.
		if( !String.IsNullOrEmpty( context.input.GetInput().value ) ) {
			context.input.SetState( InputStatusIndicator.IndicatorState.Verifying );
			// The whitespace-free text is written back into the field before filtering.
			context.input.GetInput().value = context.input.GetInput().value.RemoveWhitespace();
			// The filter sees the trimmed, lowercase form; a rejected value shows Error and a
			// notice, and nothing is sent.
			if( TextHelper.MatchesFilter( context.input.GetInput().value.Trim().ToLower() ) ) {
				// The title sent is the primary input's trimmed, lowercase value.
				ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask> request = new LoginRequest2().WithRequest( new AccountRequestBody { Title = this.primaryInput.GetInput().value.Trim().ToLower() } );
				// Appends the response handler to any existing deferred handler instead of
				// replacing it.
				request.SetDeferredHandler( (ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback)Delegate.Combine( request.GetDeferredHandler(), new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback( context.OnAvailabilityResponse ) ) );
			}
			else {
				context.input.SetState( InputStatusIndicator.IndicatorState.Error );
				MessageDialog2.ShowNotice( Localization.Get( "FACEBOOK_ERROR_MESSAGE_5" ) );
			}
		}
		else {
			context.input.SetState( InputStatusIndicator.IndicatorState.Error );
		}
	}

	private void OnConfirmClicked(
		UnityEngine.GameObject sender
	) {
		this.OnConfirmed();
	}

	private sealed partial class SubmitContext {
		internal InputStatusIndicator input;

		internal TwoInputDialog dialog;

		internal void OnAvailabilityResponse( BuildingUpgradeCompletedTask response, ManagedSocket socket ) {
			// A reply that arrives after disposal is ignored; otherwise success shows Correct and
			// failure shows Error.
			if( !dialog.IsDisposed ) {
				input.SetState( Mineria.Network.BaseResponse.SUCCESS( response ) ? InputStatusIndicator.IndicatorState.Correct : InputStatusIndicator.IndicatorState.Error );
			}
		}
	}

}
