/*
 * Shows a short notification with a title and an optional icon. Initialisation slides and fades
 * the dialog in near the top, starts a coroutine that fades it out and closes it about 2.5 seconds
 * later, and queues closing the active MessageDialog2.
 */
using System;
using System.Collections;
using Mineria.GUI;
using UnityEngine;

public sealed class PersistentNotificationDialog : UIDialog, SH.GUI.IPersistentNotificationDialog
{
    private static Action mCloseActiveDialogAction;

    private void _InitializeDialog(string title, string spriteName)
    {
        _backgroundMode = BackgroundMode.Touchable;
        _fullScreenEffect = FullScreenEffect.Disabled;

        UILabel label = GetChildComponent<UILabel>("TitleLabel");
        label.text = title;

        UISprite sprite = GetChildComponent<UISprite>("IconSprite");
        // The text-only variant passes a null sprite name, and the icon child may not exist.
        if (sprite != null)
        {
            sprite.spriteName = spriteName;
        }

        // The coroutine runs on the title label's behaviour, so it stops if that object is
        // destroyed or deactivated.
        label.StartCoroutine(AutoClose());

        Vector2 uiRoot = AppEnvironment.GetManualScreenSize();
        Vector3 initialPos = DialogObject.transform.localPosition;
        // The dialog starts at 0.2 of the screen height and slides to 0.275 over 0.15 seconds. A
        // height of 750 moves it from 150 to 206.25.
        DialogObject.transform.localPosition = new Vector3(0, uiRoot.y / 4f * 0.8f, initialPos.z);

        EventDelegate.Callback callback = delegate()
        {
            // The fade to full alpha runs only while the dialog still exists.
            if (!IsDisposed && DialogObject)
            {
                TweenAlpha.Begin(DialogObject, 0.5f, 1f);
            }
        };

        TweenPosition tp = TweenPosition.Begin(DialogObject, 0.15f, new Vector3(0, uiRoot.y / 4f * 1.1f, initialPos.z));
        tp.AddOnFinished(callback);

        TweenAlpha.Begin(DialogObject, 0.15f, 1f).from = 0f;

        // A single delegate is cached in a static field and reused by every notification.
        if (mCloseActiveDialogAction == null)
        {
            mCloseActiveDialogAction = delegate()
            {
                MessageDialog2.CloseActiveDialog();
            };
        }

        // Closing the active MessageDialog2 is handed to UpdateManager.BeginInvoke instead of
        // being called here.
        Mineria.Utils.UpdateManager.BeginInvoke(mCloseActiveDialogAction);
    }

    IEnumerator AutoClose()
    {
        // The dialog stays visible for 2 seconds, fades for 0.5 seconds, then closes.
        yield return new WaitForSeconds(2f);

        if (!IsDisposed && DialogObject)
        {
            TweenAlpha.Begin(DialogObject, 0.5f, 0f);
        }

        yield return new WaitForSeconds(0.5f);

        CloseDialog();
    }

    public static PersistentNotificationDialog CreateWithSprite(string title, string spriteName)
    {
        // The two factories use different string-table prefab names, and CreateWithText passes a
        // null sprite name.
        PersistentNotificationDialog dialog = CreateDialog<PersistentNotificationDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474669440), title, spriteName);
        return dialog;
    }

    public static PersistentNotificationDialog CreateWithText(string title)
    {
        PersistentNotificationDialog dialog = CreateDialog<PersistentNotificationDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474669202), title, null);
        return dialog;
    }
}
