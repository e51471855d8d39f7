/*
 * Small anchored popup for one lord with two buttons: one closes the popup and opens a message
 * dialog for that lord, the other closes it and shows the lord's profile. ShowLordActions creates
 * it through UIDialog.CreateDialog with the same bounds and lord that _InitializeDialog takes.
 */
using UnityEngine;
using System.Collections.Generic;
using Mineria.GUI;

public sealed class LordActionDialog3 : AnchoredPopupDialog
{
	private SH.Model.LordInfo _lordInfo;

	private void OnSendMessage()
	{
		CloseDialog();
		LordMessageDialog.Create(_lordInfo);
	}

	private void OnShowProfile()
	{
		CloseDialog();
		// The profile dialog is opened with a null host.
		LordProfileDialog.ShowInHostForLord((IHostingDialog)null, _lordInfo);
	}

	protected void _InitializeDialog(UnityEngine.Rect aBounds, SH.Model.LordInfo aLordInfo)
	{
		// A light-dismiss background lets a tap outside close the popup without either action.
		_backgroundMode = UIDialog.BackgroundMode.LightDismiss;
		_fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
		_lordInfo = aLordInfo;
		
		SetMessage(Localization.Get(StringTable.Get(-474659114)));
		var cancelButton = new AnchoredPopupDialog.ButtonSpec();
		cancelButton.ObjectPath = StringTable.Get(-474658834);
		// Despite the variable names, cancelButton opens the message dialog and okButton opens the
		// profile.
		cancelButton.OnPressed = OnSendMessage;
		
		var okButton = new AnchoredPopupDialog.ButtonSpec();
		okButton.ObjectPath = StringTable.Get(-474649117);
		okButton.OnPressed = OnShowProfile;

		var buttons = new List<AnchoredPopupDialog.ButtonSpec>();
		buttons.AddRange(new[] { cancelButton, okButton });
		// The buttons are laid out in array order, send message first and profile second, with the
		// arrow on the bottom side.
		LayoutPopup(aBounds, CreateButtons(DialogObject, buttons.ToArray()), 16f, 12f, 20f, 6f, AnchoredPopupDialog.ArrowSide.Bottom);
	}
	
	public static LordActionDialog3 ShowLordActions(UnityEngine.Rect aBounds, SH.Model.LordInfo aLordInfo)
	{
		return UIDialog.CreateDialog<LordActionDialog3> (GameViewHelper.GetRootObject(), StringTable.Get(-474624522), aBounds, aLordInfo);
	}
}
