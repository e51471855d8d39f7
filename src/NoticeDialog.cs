/*
 * Shows a short notice that slides and fades in, stays about two seconds, then fades out and
 * closes itself. DialogContext carries the screen size and start depth to the slide-in callback.
 * ShowColoredNotice differs from ShowNotice in its prefab path, a title, and a title color.
 * Opening a notice also queues closing whichever MessageDialog2 is active. Both entry points do
 * nothing while GameViewHelper reports a blocking scene.
 */
using Mineria.GUI;
using Mineria.Utils;
using SH;
using SH.GUI;
using System;
using UnityEngine;

public sealed partial class NoticeDialog : UIDialog, IPersistentNotificationDialog
{
	private static Action closeActiveMessageAction;

	public NoticeDialog()
	{
		return;
	}

	/// <summary>
	/// The title label is left as the prefab has it when no title is given.
	/// </summary>
	private void _InitializeDialog(string title, string message)
	{
		NoticeDialog.DialogContext context = null;
		context = new NoticeDialog.DialogContext();
		context.owner = this;
		base._backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.Touchable;
		base._fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
		UILabel messageLabel = base.GetChildComponent<UILabel>(StringTable.igx(-474624785));
		messageLabel.text = message;
		if (!string.IsNullOrEmpty(title))
		{
			base.GetChildComponent<UILabel>(StringTable.igx(-474642339)).text = title;
		}
		// The timer runs on the message label's component, so it stops if that label is destroyed
		// first.
		messageLabel.StartCoroutine(this.CloseSequence());
		context.screenSize = AppEnvironment.GetManualScreenSize();
		context.originalPosition = this.DialogObject.transform.localPosition;
		NoticeDialog.DialogContext activeContext = context;
		Transform dialogTransform = this.DialogObject.transform;
		// On a 1280-tall screen, the notice starts at y = 320 and slides over 0.15 s to y = 160 ×
		// 3.1 = 496.
		Vector3 startPosition = new Vector3(0f, activeContext.screenSize.y / 4f, activeContext.originalPosition.z);
		dialogTransform.localPosition = startPosition;
		TweenPosition positionTween = TweenPosition.Begin(this.DialogObject, 0.15f, new Vector3(0f, activeContext.screenSize.y / 8f * 3.1f, activeContext.originalPosition.z));
		positionTween.AddOnFinished(new EventDelegate.Callback(activeContext.OnSlideInFinished));

		TweenAlpha alphaTween = TweenAlpha.Begin(this.DialogObject, 0.15f, 1f);
		alphaTween.from = 0f;
		// The close delegate is created once and reused across notices.
		if (NoticeDialog.closeActiveMessageAction == null)
		{
			NoticeDialog.closeActiveMessageAction = new Action(NoticeDialog.CloseActiveMessage);
		}
		UpdateManager.BeginInvoke(NoticeDialog.closeActiveMessageAction);
		return;
	}

	private System.Collections.IEnumerator CloseSequence()
	{
		yield return new WaitForSeconds(2f);
		// The fade-out is skipped if the dialog was already disposed or its object destroyed. The
		// close still follows 0.5 s later.
		if (!this.IsDisposed && this.DialogObject)
		{
			TweenAlpha.Begin(this.DialogObject, 0.5f, 0f);
		}
		yield return new WaitForSeconds(0.5f);
		this.CloseDialog();
	}

	public static void ShowNotice(String message)
	{
		if (!GameViewHelper.IsBlockingScene())
		{
			UIDialog.CreateDialog<NoticeDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474660973), new object[] { null, message });
		}
		return;
	}

	public static void ShowColoredNotice(String title, String message, Color titleColor)
	{
		if (!GameViewHelper.IsBlockingScene())
		{
			UIDialog dialog = UIDialog.CreateDialog<NoticeDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474668930), new object[] { title, message });
			MineriaExtensions.GetChild<UILabel>(dialog.DialogObject, StringTable.igx(-474642339)).color = titleColor;
		}
		return;
	}

	private static void CloseActiveMessage()
	{
		MessageDialog2.CloseActiveDialog();
		return;
	}

	private sealed partial class DialogContext
	{
		internal Vector2 screenSize;
		internal Vector3 originalPosition;
		internal NoticeDialog owner;

		public DialogContext()
		{
			return;
		}

		/// <summary>
		/// Settles the notice at the tween's end point once the slide is over.
		/// </summary>
		internal void OnSlideInFinished()
		{
			// Reapplies the tween's target, so the notice ends exactly at the slide-in end point.
			if (!owner.IsDisposed && owner.DialogObject)
			{
				owner.DialogObject.transform.localPosition = new Vector3(0f, screenSize.y / 8f * 3.1f, originalPosition.z);
			}
		}
	}
}
