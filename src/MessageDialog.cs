/*
 * Shows a confirmation popup. _InitializeDialog writes the title, the description, the button
 * label key and a number. The confirm button runs every registered dismiss listener and then
 * closes the dialog, and the listeners are disposed with the dialog.
 */
using UnityEngine;
using System;
using Mineria.Data;
using Mineria.GUI;

public sealed class MessageDialog : UIDialog
{
	private DisposableEvent handler = new DisposableEvent();
	
	public MessageDialog () : base() { }
	
	public void AddDismissListener (Action callback)
	{
		handler.Register(callback);
	}
	
	public void RemoveDismissListener (Action callback)
	{
		handler.Unregister(callback);
	}
	
	protected void _InitializeDialog (string title, string desc, string confirmation, long time)
	{
		_backgroundMode = UIDialog.BackgroundMode.BlockedAndTapToDismiss;
		_fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
		_position = UIDialog.DefaultPosition.Upper;
		
		DialogObject.GetChild<UILabel>("DPanel_Friend_Confirm/Title").text = title;
		DialogObject.GetChild<UILabel>("Description").text = desc;
		
		// The number is shown with group separators, so 12345 appears as "12,345".
		DialogObject.GetChild<UILabel>("Button", "Value").text = time.ToString("#,0");
		DialogObject.GetChild<UILocalize>("Button", "Label").key = confirmation;
		
		DialogObject.GetEventListener("Button").onClick = onConfirmButtonClicked;
	}
	protected override void _DestroyDialog()
	{
		handler.Dispose();
		base._DestroyDialog();
	}
	
	public static MessageDialog CreateMessage (string title, string desc, long time)
	{
		// Works like CreateMessageWithLabel but with a fixed button label key; the arguments
		// follow the order of _InitializeDialog's parameters.
		return CreateDialog<MessageDialog>(GameViewHelper.GetRootObject(), "afz", title, desc, "UI_DPANEL_FRIEND_HEADER_NO", time);
	}
	public static MessageDialog CreateMessageWithLabel (string title, string desc, string confirmation, long time)
	{
		return CreateDialog<MessageDialog>(GameViewHelper.GetRootObject(), "afz", title, desc, confirmation, time);
	}
	
	#region Events
	private void onConfirmButtonClicked (GameObject gameObject)
	{
		handler.Invoke();
		CloseDialog();
	}
	#endregion
}
