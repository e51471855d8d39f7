/*
 * Popup anchored to a screen rect that acts on one player from a guild dialog. It offers two
 * buttons: one removes the player from the guild, and the other opens the player's public profile
 * through the parent dialog. Show hands the rect, player and parent dialog to CreateDialog.
 * _InitializeDialog takes the same three values, stores the player and parent, and builds and lays
 * out the buttons. The removal goes to the server as a ProfileUpdateRequest wrapped in a
 * GuildRegionRequest, and its reply is handled later in OnKickComplete.
 */
using UnityEngine;

using Mineria.GUI;
using Mineria.Network;

public sealed class PlayerPopupMenu : AnchoredPopupDialog {

	SH.GUI.Dialog.GuildDialog _parentDialog;
	Player player;

	public PlayerPopupMenu() { }

	#region private methods

	void OnKick() {
		CloseDialog();

		// OnSetPrefix only swaps the button's sprite, so permission level 2 is checked again here.
		// Without it, no request is sent and the error dialog appears instead.
		if (Player.Current.HasGuildPermissionFor(_parentDialog.Data, 2)) {
			var request = new ProfileUpdateRequest();
			// Build carries the current player's guild id and Platform the target player's id. The
			// wrapper's deferred handler, OnKickComplete, receives the reply.
			request.Build = Player.Current.GuildInfo.GuildID;
			request.Platform = player.Id;

			new GuildRegionRequest().WithRequest(request).SetDeferredHandler(OnKickComplete);
		}
		else {
			MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
		}
	}

	void OnKickComplete(PlayerSyncResponse response, ManagedSocket socket) {
		// A failed response shows nothing; on success the localized text takes the removed
		// player's name as its format argument.
		if (BaseResponse.SUCCESS(response)) {
			MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.igx(-474662036)), player.Name));
		}
	}

	void OnOpenPublicProfile() {
		CloseDialog();
		_parentDialog.ShowPlayerPublicProfile(player);
	}

	void OnSetPrefix(GameObject o) {
		// Runs as the OnFound callback for the kick button and changes that button's sprite when
		// the current player lacks permission level 2.
		if (!Player.Current.HasGuildPermissionFor(_parentDialog.Data, 2)) {
			o.GetComponent<UISprite>().spriteName = StringTable.igx(-474624883);
		}
	}

	#endregion

	#region protected methods

	protected void _InitializeDialog(Rect basePosition, Player player, SH.GUI.Dialog.GuildDialog parentDialog) {
		_backgroundMode = UIDialog.BackgroundMode.LightDismiss;
		_fullScreenEffect = UIDialog.FullScreenEffect.Disabled;

		_parentDialog = parentDialog;
		this.player = player;

		// Buttons are located by object path; only the kick button has an OnFound hook. The
		// returned widgets are then passed to LayoutPopup with the arrow on top.
		UIWidget[] uids = CreateButtons(this.DialogObject, new AnchoredPopupDialog.ButtonSpec[] {
			new AnchoredPopupDialog.ButtonSpec() { ObjectPath = StringTable.igx(-474663719), OnPressed = OnKick, OnFound = OnSetPrefix },
			new AnchoredPopupDialog.ButtonSpec() { ObjectPath =  StringTable.igx(-474649117), OnPressed = OnOpenPublicProfile }
		});
		
		string title = Localization.Get(StringTable.igx(-474658629));
		this.SetMessage(title);
		this.LayoutPopup(basePosition, uids, 16f, 12f, 20f, 6f, AnchoredPopupDialog.ArrowSide.TOP);
	}

	#endregion
	#region public methods

	/// <summary>
	/// Creates the popup under the game's root object; the menu stores the player and parent dialog
	/// for its button handlers.
	/// </summary>
	public static PlayerPopupMenu Show(Rect basePosition, Player player, SH.GUI.Dialog.GuildDialog parentDialog) {
		return UIDialog.CreateDialog<PlayerPopupMenu>(GameViewHelper.GetRootObject(), StringTable.igx(-474624522), basePosition, player, parentDialog);
	}

	#endregion
}
