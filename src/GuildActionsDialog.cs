/*
 * Shows a light-dismiss popup anchored to a rectangle, offering two actions for a player listed in
 * a guild dialog: invite and view profile. Show builds the dialog through UIDialog.CreateDialog
 * with the same rectangle, player and guild dialog that _InitializeDialog receives, and those are
 * kept for the button handlers. Each handler closes the popup before acting. Guild permission 2 is
 * checked twice: once to restyle the invite button when it is found, and again when it is pressed.
 */
using System;
using Mineria.Data;
using UnityEngine;
using Mineria.Utils;
using Mineria.GUI;

using SH.Model;
using SH.GUI.Control;
using SH.GUI.Dialog;

public sealed class GuildActionsDialog : AnchoredPopupDialog
{
	//===================================================================================
	private GuildDialog mGuildDialog;
	private Player mPlayer;
	//===================================================================================
	private void _OnInvite()
	{
		CloseDialog();
		// The permission is checked again at press time, because the restyled button can still be
		// pressed.
		if (Player.Current.HasGuildPermissionFor(mGuildDialog.Data, 2))
		{
			Guild.JoinGuildAsUser(mPlayer);
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
		}
	}
	//===================================================================================
	private void _OnShowProfile()
	{
		CloseDialog();
		mGuildDialog.ShowPlayerPublicProfile(mPlayer);
	}
	//===================================================================================
	protected void _InitializeDialog(Rect aRect, Player aPlayer, GuildDialog aGuildDialog)
	{
		// Light dismiss lets a tap outside the popup close it; the full-screen effect is turned
		// off.
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
		mGuildDialog = aGuildDialog;
		mPlayer = aPlayer;

		ButtonSpec[] items = new ButtonSpec[]
		{
			new ButtonSpec() { ObjectPath = StringTable.Get(-474659026), OnPressed = new Action(_OnInvite), OnFound = new ValueCallback<GameObject>(_OnInviteButtonFound) },
			new ButtonSpec() { ObjectPath = StringTable.Get(-474649117), OnPressed = new Action(_OnShowProfile) }
		};

		UIWidget[] buttons = CreateButtons(DialogObject, items);
		SetMessage(Localization.Get("GUILD_INVITE_Title"));
		LayoutPopup(aRect, buttons, 16f, 12f, 20f, 6f, ArrowSide.Left);
	}
	//===================================================================================
	public static GuildActionsDialog Show(Rect aRect, Player aPlayer, GuildDialog aGuildDialog)
	{
		return UIDialog.CreateDialog<GuildActionsDialog>(GameViewHelper.GetRootObject(), "MsgBox", aRect, aPlayer, aGuildDialog);
	}
	//===================================================================================
	private void _OnInviteButtonFound(GameObject aButton)
	{
		// Swaps the button sprite when the target player already has guild info or the current
		// player lacks permission 2. Only the look changes; the press handler stays attached.
		if (mPlayer.GuildInfo != null || !Player.Current.HasGuildPermissionFor(mGuildDialog.Data, 2))
		{
			aButton.GetComponent<UISprite>().spriteName = StringTable.Get(-474624883);
		}
	}
	//===================================================================================
}
