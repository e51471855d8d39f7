/*
 * Builds the guild info panel as a column of action buttons, showing each one only if the current
 * player holds its guild permission bit; the leave button is always shown. Each click checks the
 * permission again and opens an input, choice or confirm dialog, and small context objects carry
 * the state that the later server reply needs. Join type and power level are written to the guild
 * data before the request and restored by the reply handler if it fails; bulletin and description
 * are written only after a successful reply. Labels refresh from the data's PropertyChanged event,
 * the broadcast countdown updates through UpdateManager, and both are released in
 * _DisposeInternal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mineria.GUI;
using Mineria.Utils;
using SH.GUI.Dialog;
using UnityEngine;
using Object = System.Object;
using Component = UnityEngine.Component;

public sealed partial class GuildInfoControl2 : UIControl, IUpdatable {
	/// <summary>
	/// Every button reads and writes the guild held in this dialog's Data.
	/// </summary>
	private GuildDialog guildDialog;

	/// <summary>
	/// OnUpdate rewrites this each tick with either the cooldown countdown or the plain text.
	/// </summary>
	private UILabel     broadcastLabel;

	/// <summary>
	/// Written by RefreshLabels even when its button is hidden.
	/// </summary>
	private UILabel     joinTypeLabel;

	private UILabel     powerLevelLabel;

	public  GuildInfoControl2(
		GameObject         owner,
		Mineria.GUI.UIDialog dialog
	) : base( "P_Guild_Control", owner ) {
		// The dialog passed in must be a GuildDialog; otherwise the cast yields null and the next
		// line throws.
		this.guildDialog = (dialog as GuildDialog);
		// This subscription must be removed in _DisposeInternal, which detaches it with an equal
		// delegate.
		this.guildDialog.Data.PropertyChanged += new PropertyChangedEventHandler(this.OnDataPropertyChanged);
		UIWidget button;
		List<UIWidget> buttons;
		Int32 index;
		UIWidget background = this.UIObject.GetChild<UIWidget>( "Background" );
		Vector2 screenSize = AppEnvironment.GetManualScreenSize();
		// Example: a 1920x1080 manual size gives a background 1270 wide, placed at y = 540 - 122 =
		// 418.
		background.width = (Int32)( screenSize.x - (Single)650 );
		background.transform.localPosition = new UnityEngine.Vector3( 0.0f, screenSize.y / 2.0f - 122.0f, 0.0f );
		// Holds only the visible buttons, so the layout loop stacks them with no gaps.
		buttons = new System.Collections.Generic.List<UIWidget>();
		button = this.UIObject.GetChild<UIWidget>( "Button_A" );
		this.broadcastLabel = ((MonoBehaviour)button).GetChild<UILabel>( "Background", "Line" );
		this.broadcastLabel.text = Localization.Get( "Guild_Broadcast" );
		if( Player.Current.HasGuildPermissionFor( this.guildDialog.Data, 128 ) ) {
			// Countdown ticks are registered only for players with bit 128, while _DisposeInternal
			// unregisters in every case.
			UpdateManager.RegisterCallback( this, UpdateManager.UpdateStage.Second );
			((MonoBehaviour)button).GetEventListener().onClick = new UIEventListener.VoidDelegate( this.OnBroadcastClicked );
			buttons.Add( button );
		}
		else {
			((Component)button).gameObject.SetActive( false );
		}
		this.joinTypeLabel = this.UIObject.GetChild<UILabel>( "Button_B", "Label_Description", "Description" );
		button = this.UIObject.GetChild<UIWidget>( "Button_B" );
		// Buttons B and C both depend on bit 16.
		if( Player.Current.HasGuildPermissionFor( this.guildDialog.Data, 16 ) ) {
			((MonoBehaviour)button).GetEventListener().onClick = new UIEventListener.VoidDelegate( this.OnJoinTypeClicked );
			buttons.Add( button );
		}
		else {
			((Component)button).gameObject.SetActive( false );
		}
		this.powerLevelLabel = this.UIObject.GetChild<UILabel>( "Button_C", "Label_Required" );
		button = this.UIObject.GetChild<UIWidget>( "Button_C" );
		if( Player.Current.HasGuildPermissionFor( this.guildDialog.Data, 16 ) ) {
			((MonoBehaviour)button).GetEventListener().onClick = new UIEventListener.VoidDelegate( this.OnPowerLevelClicked );
			buttons.Add( button );
		}
		else {
			((Component)button).gameObject.SetActive( false );
		}
		button = this.UIObject.GetChild<UIWidget>( "Button_D" );
		if( Player.Current.HasGuildPermissionFor( this.guildDialog.Data, 512 ) ) {
			((MonoBehaviour)button).GetEventListener().onClick = new UIEventListener.VoidDelegate( this.OnBulletinClicked );
			buttons.Add( button );
		}
		else {
			((Component)button).gameObject.SetActive( false );
		}
		button = this.UIObject.GetChild<UIWidget>( "Button_E" );
		if( Player.Current.HasGuildPermissionFor( this.guildDialog.Data, 32 ) ) {
			((MonoBehaviour)button).GetEventListener().onClick = new UIEventListener.VoidDelegate( this.OnDescriptionClicked );
			buttons.Add( button );
		}
		else {
			((Component)button).gameObject.SetActive( false );
		}
		button = this.UIObject.GetChild<UIWidget>( "Button_G" );
		if( Player.Current.HasGuildPermissionFor( this.guildDialog.Data, 256 ) ) {
			((MonoBehaviour)button).GetEventListener().onClick = new UIEventListener.VoidDelegate( this.OnApplicationsClicked );
			buttons.Add( button );
		}
		else {
			((Component)button).gameObject.SetActive( false );
		}
		// The leave button has no permission check and is always the last one stacked.
		button = this.UIObject.GetChild<UIWidget>( "Button_I" );
		((MonoBehaviour)button).GetEventListener().onClick = new UIEventListener.VoidDelegate( this.OnLeaveClicked );
		buttons.Add( button );
		// Each button spans the full width and gets a 128-unit row that starts 100 below the top:
		// index 0 covers -100 to -228 and index 1 covers -228 to -356.
		for( index = 0; index < buttons.Count; index++ ) {
			button = buttons[index];
			((UIRect)button).leftAnchor.Set( 0.0f, 0.0f );
			((UIRect)button).rightAnchor.Set( 1.0f, 0.0f );
			((UIRect)button).topAnchor.Set( 1.0f, (Single)(-128 * index - 100) );
			((UIRect)button).bottomAnchor.Set( 1.0f, (Single)(-128 * ( index + 1 ) - 100) );
			WidgetLayoutHelper.ResetAnchors( ((Component)button).gameObject );
			// Only the bottom button hides its divider line.
			if( index + 1 == buttons.Count ) {
				((MonoBehaviour)button).GetChild( "Line" ).SetActive( false );
			}
		}
		// The height allows one row more than the button count; three buttons give 512.
		background.height = 128 * ( buttons.Count + 1 );
		this.RefreshLabels();
	}

	public void OnUpdate() {
		// At exactly the broadcast time the plain text is shown, but OnBroadcastClicked still
		// reports the cooldown, because it tests with < instead of >.
		if( this.guildDialog.Data.NextBoradcast > ServerClock.GetServerNow() ) {
			this.broadcastLabel.text = string.Format( Localization.Get( "Guild_Broadcast_Countdown" ), TextHelper.FormatDuration( this.guildDialog.Data.NextBoradcast - ServerClock.GetServerNow() ) );
		}
		else {
			this.broadcastLabel.text = Localization.Get( "Guild_Broadcast" );
		}
	}

	/// <summary>
	/// Detaches the data event and the update callback before base disposal.
	/// </summary>
	protected override void _DisposeInternal() {
		this.guildDialog.Data.PropertyChanged -= new PropertyChangedEventHandler(this.OnDataPropertyChanged);
		UpdateManager.UnregisterCallback( this, UpdateManager.UpdateStage.Second );
		base._DisposeInternal();
	}

	private void RefreshLabels() {
		this.joinTypeLabel.text = this.guildDialog.Data.JoinTypeString;
		// Uses the same format pattern as the power-level choice labels.
		this.powerLevelLabel.text = TextHelper.FormatLocalized( "@%@", new object[] { this.guildDialog.Data.PowerLvRequired } );
	}

	private void OnDataPropertyChanged(
		Object                   sender,
		PropertyChangedEventArgs args
	) {
		this.RefreshLabels();
	}

	private void OnBroadcastClicked(
		GameObject sender
	) {
		// Bit 128 is required; the name input opens only after NextBoradcast has passed.
		if( Player.Current.HasGuildPermissionFor( this.guildDialog.Data, 128 ) ) {
			if( this.guildDialog.Data.NextBoradcast < ServerClock.GetServerNow() ) {
				NameInputDialog.Show( this.guildDialog.Data );
			}
			else {
				MessageDialog2.ShowErrorCode( ServerError.ERROR_GUILD_BROADCAST_COOLDOWN );
			}
		}
		else {
			MessageDialog2.ShowErrorCode( ServerError.ERROR_GUILD_NO_PERMISSION );
		}
	}

	private void OnApplicationsClicked(
		GameObject sender
	) {
		// Bit 256 opens the edit dialog for this guild; players without it see the permission
		// error.
		if( Player.Current.HasGuildPermissionFor( this.guildDialog.Data, 256 ) ) {
			KingdomEditDialog.Open( this.guildDialog.Data );
		}
		else {
			MessageDialog2.ShowErrorCode( ServerError.ERROR_GUILD_NO_PERMISSION );
		}
	}

	private void OnBulletinClicked(
		GameObject sender
	) {
		// Players with bit 512 get an input capped at 2000 characters; others get a read-only view
		// of the bulletin.
		if( Player.Current.HasGuildPermissionFor( this.guildDialog.Data, 512 ) ) {
			BulletinEditContext context = new BulletinEditContext();
			context.owner = this;
			// The context keeps the input dialog so the save reply can read its text later.
			context.dialog = UIDialog.CreateDialog<TextInputDialog>( GameViewHelper.GetRootObject(), "P_Guild_Input", (object)Localization.Get( "Guild_Bulletin" ), (object)this.guildDialog.Data.Bulletin );
			context.dialog.SetCharacterLimit( 2000 );
			context.dialog.SetText( this.guildDialog.Data.Bulletin );
			context.dialog.AddChangedListener( new ValueCallback<TextInputDialog>( context.OnBulletinChanged ) );
		}
		else {
			MessageDialog3.Create( Localization.Get( "Guild_Bulletin_View" ), this.guildDialog.Data.Bulletin );
		}
	}

	private void OnDescriptionClicked(
		GameObject sender
	) {
		// Same flow as the bulletin, but no character limit is set.
		if( Player.Current.HasGuildPermissionFor( this.guildDialog.Data, 32 ) ) {
			DescriptionEditContext context = new DescriptionEditContext();
			context.owner = this;
			context.dialog = UIDialog.CreateDialog<TextInputDialog>( GameViewHelper.GetRootObject(), "P_Guild_Input", (object)Localization.Get( "Guild_EditDescription" ), (object)this.guildDialog.Data.Description );
			context.dialog.AddChangedListener( new ValueCallback<TextInputDialog>( context.OnDescriptionChanged ) );
		}
		else {
			MessageDialog3.Create( Localization.Get( "Guild_EditDescription" ), this.guildDialog.Data.Description );
		}
	}

	private void OnPowerLevelClicked(
		GameObject sender
	) {
		if( Player.Current.HasGuildPermissionFor( this.guildDialog.Data, 16 ) ) {
			String[] labels;
			// One label per level from 0 to BaseTimes.Length; a length of 5 gives six choices, 0
			// through 5, and the chosen index becomes the level directly.
			labels = new String[GameSettings2.Current.BaseTimes.Length + 1];
			for( Int32 i = 0; i <= GameSettings2.Current.BaseTimes.Length; ++i ) {
				labels[i] = TextHelper.FormatLocalized( "@%@", new object[] { i } );
			}
			// The current level is preselected; OnPowerLevelDialogClosed decides whether anything
			// is sent.
			ChoiceDialog.Show(
					Localization.Get( "Guild_EditLevelRequired" ),
					labels,
					600,
					128,
					this.guildDialog.Data.PowerLvRequired
				).OnDialogClosed += new Mineria.GUI.UIDialog.OnDialogClosedHandler( this.OnPowerLevelDialogClosed );
		}
		else {
			MessageDialog2.ShowErrorCode( ServerError.ERROR_GUILD_NO_PERMISSION );
		}
	}

	private void OnJoinTypeClicked(
		GameObject sender
	) {
		if( Player.Current.HasGuildPermissionFor( this.guildDialog.Data, 16 ) ) {
			String[] labels;
			// Three join types, whose indices 0 to 2 are stored directly as JoinType.
			labels = new String[] {
				Guild.GetJoinTypeText( 0 ),
				Guild.GetJoinTypeText( 1 ),
				Guild.GetJoinTypeText( 2 )
			};
			ChoiceDialog.Show(
					Localization.Get( "GUILD_REQUEST_TO_JOIN_CHANGE_SETTING" ),
					labels,
					600,
					128,
					this.guildDialog.Data.JoinType
				).OnDialogClosed += new Mineria.GUI.UIDialog.OnDialogClosedHandler( this.OnJoinTypeDialogClosed );
		}
		else {
			MessageDialog2.ShowErrorCode( ServerError.ERROR_GUILD_NO_PERMISSION );
		}
	}

	//<summary>
	//Handles the leave group button.
	//</summary>
	private void OnLeaveClicked(
		GameObject sender
	) {
		String text;
		text = Localization.Get( "GUILD_CONFIRM_DIALOG_DESCRIPTION1" );
		// A rank-5 player with other members is refused; a rank-5 player who is the only member
		// gets the second confirmation text.
		if( Player.Current.GuildInfo.GuildRank == 5 ) {
			if( Player.Current.CurrentGuild.MemberCount > 1 ) {
				MessageDialog2.ShowErrorCode( ServerError.ERROR_GUILD_TRANSFER_LEADER_BEFORE_QUIT );
				return;
			}
			text = Localization.Get( "GUILD_CONFIRM_DIALOG_DESCRIPTION2" );
		}
		ConfirmDialog2.CreateConfirmDialog( Localization.Get( "GUILD_CONFIRM_DIALOG_TITLE" ), text ).AddSelectionHandler( new ConfirmDialog2.DialogCallback( this.OnLeaveConfirmed ) );
	}

	private void OnPowerLevelDialogClosed(
		Mineria.GUI.UIDialog dialog
	) {
		ChoiceDialog choice;
		choice = (dialog as ChoiceDialog);
		// A negative index (nothing chosen) or an unchanged level sends nothing.
		if( choice.GetSelectedIndex() >= 0 && choice.GetSelectedIndex() != this.guildDialog.Data.PowerLvRequired ) {
			PowerLevelSelectContext context = new PowerLevelSelectContext();
			context.owner = this;
			// The old level is saved before the early write so that a refused reply can restore
			// it.
			context.previousLevel = this.guildDialog.Data.PowerLvRequired;
			this.guildDialog.Data.PowerLvRequired = choice.GetSelectedIndex();
			// The guild id goes in Build and the new level in PageSize.
			new RankingRequest().WithRequest( new ProfileUpdateRequest { Build = this.guildDialog.Data.Id, PageSize = this.guildDialog.Data.PowerLvRequired } ).SetDeferredHandler( new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback( context.OnResponse ) );
		}
	}

	private void OnJoinTypeDialogClosed(
		Mineria.GUI.UIDialog dialog
	) {
		ChoiceDialog choice;
		choice = (dialog as ChoiceDialog);
		if( choice.GetSelectedIndex() >= 0 && choice.GetSelectedIndex() != this.guildDialog.Data.JoinType ) {
			JoinTypeSelectContext context = new JoinTypeSelectContext();
			context.owner = this;
			context.previousJoinType = this.guildDialog.Data.JoinType;
			this.guildDialog.Data.JoinType = choice.GetSelectedIndex();
			// The chosen index travels in Page.
			new GetArmiesRequest().WithRequest( new ProfileUpdateRequest { Build = this.guildDialog.Data.Id, Page = choice.GetSelectedIndex() } ).SetDeferredHandler( new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback( context.OnResponse ) );
		}
	}

	//<summary>
	//Handles the leave group dialog closing.
	//</summary>
	private void OnLeaveConfirmed(
		Int32 result
	) {
		// Only result 0 sends the leave request.
		if( result == 0 ) {
			new ChangeStatusRequestHandler().WithRequest( new ProfileUpdateRequest { Build = Player.Current.GuildInfo.GuildID } ).SetDeferredHandler( new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback( this.OnLeaveResponse ) );
		}
	}

	//<summary>
	//Handles the leave group request response
	//</summary>
	private void OnLeaveResponse(
		PlayerSyncResponse response,
		ManagedSocket      socket
	) {
		// A failed reply leaves the player's guild references and the dialog unchanged.
		if( Mineria.Network.BaseResponse.SUCCESS( response ) ) {
			MessageDialog2.ShowMessage( string.Format( Localization.Get( "@$+@$" ), this.guildDialog.Data.Name, this.guildDialog.Data.ShortCode ) );
			if( Player.Current.CurrentGuild != null ) {
				// Called on the old guild before its reference is cleared.
				Player.Current.CurrentGuild.SendSelected( false );
			}
			Player.Current.CurrentGuild = null;
			Player.Current.GuildInfo = null;
			this.guildDialog.CloseDialog();
		}
	}

	private sealed partial class BulletinEditContext {
		internal TextInputDialog dialog;

		internal GuildInfoControl2 owner;

		/// <summary>
		/// A changed text is sent with request 926 and shown once the reply succeeds.
		/// </summary>
		internal void OnBulletinChanged( TextInputDialog input ) {
			Guild guild = owner.guildDialog.Data;
			// Unchanged text sends no request.
			if( input.GetText() != guild.Bulletin ) {
				BulletinSaveContext save = new BulletinSaveContext();
				save.parent = this;
				// Blocks input until OnResponse closes it, on both success and failure.
				save.blockingDialog = BlockingDialog.CreateBlockingDialog();
				new SpeedUpRequest().WithRequest( new ProfileUpdateRequest { Build = guild.Id, Locale = input.GetText() } ).SetDeferredHandler( new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback( save.OnResponse ) );
			}
		}

		private sealed class BulletinSaveContext {
			internal BlockingDialog blockingDialog;

			internal BulletinEditContext parent;

			internal void OnResponse( PlayerSyncResponse response, ManagedSocket socket ) {
				blockingDialog.CloseDialog();
				if( Mineria.Network.BaseResponse.SUCCESS( response ) ) {
					// Copies the input dialog's text at reply time into the guild data.
					parent.owner.guildDialog.Data.Bulletin = parent.dialog.GetText();
				}
			}
		}
	}

	private sealed partial class DescriptionEditContext {
		internal TextInputDialog dialog;

		internal GuildInfoControl2 owner;

		/// <summary>
		/// A changed text is sent with request 925 and shown once the reply succeeds.
		/// </summary>
		internal void OnDescriptionChanged( TextInputDialog input ) {
			Guild guild = owner.guildDialog.Data;
			// Unchanged text sends no request.
			if( input.GetText() != guild.Description ) {
				DescriptionSaveContext save = new DescriptionSaveContext();
				save.parent = this;
				// Closed by OnResponse whatever the outcome.
				save.blockingDialog = BlockingDialog.CreateBlockingDialog();
				new CityInfoRequest2().WithRequest( new ProfileUpdateRequest { Build = guild.Id, Locale = input.GetText() } ).SetDeferredHandler( new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback( save.OnResponse ) );
			}
		}

		private sealed class DescriptionSaveContext {
			internal BlockingDialog blockingDialog;

			internal DescriptionEditContext parent;

			internal void OnResponse( PlayerSyncResponse response, ManagedSocket socket ) {
				blockingDialog.CloseDialog();
				if( Mineria.Network.BaseResponse.SUCCESS( response ) ) {
					// Only a successful reply updates the shown description.
					parent.owner.guildDialog.Data.Description = parent.dialog.GetText();
				}
			}
		}
	}

	private sealed partial class PowerLevelSelectContext {
		/// <summary>
		/// The level in force before the early write.
		/// </summary>
		internal int previousLevel;

		internal GuildInfoControl2 owner;

		/// <summary>
		/// A refused change puts the old level back.
		/// </summary>
		internal void OnResponse( PlayerSyncResponse response, ManagedSocket socket ) {
			if( !Mineria.Network.BaseResponse.SUCCESS( response ) ) {
				owner.guildDialog.Data.PowerLvRequired = previousLevel;
			}
		}
	}

	private sealed partial class JoinTypeSelectContext {
		internal int previousJoinType;

		internal GuildInfoControl2 owner;

		/// <summary>
		/// A failure restores the saved join type; a success keeps the value already written.
		/// </summary>
		internal void OnResponse( PlayerSyncResponse response, ManagedSocket socket ) {
			if( !Mineria.Network.BaseResponse.SUCCESS( response ) ) {
				owner.guildDialog.Data.JoinType = previousJoinType;
			}
		}
	}

}
