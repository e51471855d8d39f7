/*
 * Shows a popup anchored to a guild member's entry, with two guild action buttons and a
 * public-profile button. Each action closes the popup first. If the current player passes
 * HasGuildPermissionFor on the guild, it sends a server request carrying the guild's id and the
 * member's id; otherwise it shows a no-permission error. Deferred handlers run when the response
 * arrives and show a localized message only on success. The GameObject overloads at the end apply
 * the same permission check to change a button's sprite.
 */
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using SH;
using SH.GUI.Dialog;
using SH.Model;
using SH.Scene;
using UnityEngine;

public sealed class GuildMemberDialog2 : AnchoredPopupDialog
{
	private GuildDialog _GuildDialog;
	private Player _Player;

	#region View
	private void _CheckForShortCodeClicked () 
	{
		// The popup is closed before the check, so it is gone whether the request goes out or the
		// error appears.
		CloseDialog();
		if(Player.Current.HasGuildPermissionFor(_GuildDialog.Data, 1)) {
			// Build carries the guild's id and Platform carries the member's id; _OnPlayerKicked
			// handles the reply.
			new TroopTable().WithRequest(new ProfileUpdateRequest{ Build = _GuildDialog.Data.Id, Platform = _Player.Id}).SetDeferredHandler(_OnPlayerKicked);
		} else {
			MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
		}
	}

	private void _PromoteButtonClicked () 
	{
		CloseDialog();
		if(Player.Current.HasGuildPermissionFor(_GuildDialog.Data, 1)) {
			new GuildPromoteReuest().WithRequest(new ProfileUpdateRequest{ Build = _GuildDialog.Data.Id, Platform = _Player.Id}).SetDeferredHandler(_OnPlayerPromoted);
		} else {
			MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
		}
	}

	private void _PublicProfileButtonClicked () 
	{
		CloseDialog();
		_GuildDialog.ShowPlayerPublicProfile(_Player);
	}
	#endregion

	#region Construction

	/// <summary>
	/// Stores the guild dialog and member that every handler reads, so it has to run before any
	/// button is used. LightDismiss lets a tap outside the popup close it.
	/// </summary>
	protected
	void
	_InitializeDialog (Rect mainButtonRect, Player p, GuildDialog d) {
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;

		_GuildDialog = d;
		_Player = p;
		// The two round buttons also name the handlers as OnFound; the GameObject overloads below
		// match that use, changing the sprite when permission is missing.
		var buttons = CreateButtons(DialogObject, new ButtonSpec[] {
			new ButtonSpec{ObjectPath = "Button - Dialog - Flyout Alert Button Round Set - Left", OnPressed = _PromoteButtonClicked, OnFound = _CheckForShortCodeClicked},
			new ButtonSpec{ObjectPath = "Button - Dialog - Flyout Alert Button Round Set - Right", OnPressed = _CheckForShortCodeClicked, OnFound = _PromoteButtonClicked},
			new ButtonSpec{ObjectPath = "Button - Dialog - Flyout Alert Button - Full", OnPressed = _PublicProfileButtonClicked}
		});
		SetMessage(_Player.Name);
		// Places the popup relative to mainButtonRect with arrows on both sides.
		LayoutPopup(mainButtonRect, buttons, 16, 12, 20, 6, ArrowSide.Double);
	}

	/// <summary>
	/// Extra arguments mainButtonRect, p and g match the parameters of _InitializeDialog, which
	/// takes the same three values.
	/// </summary>
	public static GuildMemberDialog2 Create(Rect mainButtonRect, Player p, GuildDialog g) 
	{
		return CreateDialog<GuildMemberDialog2>(GameViewHelper.GetRootObject(), StringTable.Get(-474624522), mainButtonRect, p, g);
	}
	#endregion

	/// <summary>
	/// A failed response shows nothing; on success the member's name is formatted into the
	/// localized text.
	/// </summary>
	private void _OnPlayerKicked(PlayerSyncResponse response, ManagedSocket socket)
	{
		if(BaseResponse.SUCCESS(response))
		{
			MessageDialog2.ShowMessage(string.Format(Localization.Get("YouHavePromoted"), _Player.Name));
		}
	}

	private void _OnPlayerPromoted(PlayerSyncResponse response, ManagedSocket socket)
	{
		if(BaseResponse.SUCCESS(response))
		{
			if(BaseResponse.SUCCESS(response))
				MessageDialog2.ShowMessage(string.Format(Localization.Get("YouHavePromoted"), _Player.Name));
		}
	}


	/// <summary>
	/// Without permission the button's sprite is replaced with one taken from the string table;
	/// with permission it is left as it is.
	/// </summary>
	private void _CheckForShortCodeClicked(GameObject button)
	{
		if(!Player.Current.HasGuildPermissionFor(_GuildDialog.Data, 1))
		{
			button.GetComponent<UISprite>().spriteName = StringTable.Get(-474624883);
		}
	}

	private void _PromoteButtonClicked(GameObject button) 
	{
		if(!Player.Current.HasGuildPermissionFor(_GuildDialog.Data, 1))
		{
			button.GetComponent<UISprite>().spriteName = StringTable.Get(-474624883);
		}
	}
}
