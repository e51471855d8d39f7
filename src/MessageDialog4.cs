/*
 * Opens a message panel that is as tall as the screen and a third of its width, placed just past
 * the right edge. The title and message go into its labels, the message label is sized to the
 * panel, and a deferred step tweens the panel into view. Create builds it from the "ErrorDialog"
 * prefab with the title and message.
 */
using Mineria.GUI;
using SH.Controller;
using UnityEngine;

public sealed partial class MessageDialog4 : UIDialog
{
    protected void _InitializeDialog(string DialogTitle, string DialogMessage)
    {
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;

        Vector2 _vector2 = AppEnvironment.GetManualScreenSize();

        UISprite _background = DialogObject.GetChild<UISprite>(StringTable.Get(-474631528));
        _background.height = (int) _vector2.y;
        _background.width = (int) (_vector2.x / 3);

        // Example: a 1920-wide screen gives a 640-wide panel at x = 960 + 320 = 1280, entirely
        // off-screen.
        DialogObject.transform.localPosition = new Vector3((_vector2.x / 2) + (_background.width / 2), 0, DialogObject.transform.localPosition.z);

        DialogObject.GetChild<UILabel>(StringTable.Get(-474631528), StringTable.Get(-474648953), StringTable.Get(-474624785)).text = DialogTitle;

        UIScrollView _statScrollView = DialogObject.GetChild<UIScrollView>("Strategy_Recommendation_Scroll_View");
        UILabel _label = _statScrollView.GetChild<UILabel>("Text_Recommended_Strategy");
        // The label keeps a 112-unit margin inside the panel, and its y offset for a 1080-high
        // screen is (1080 - 148) / 2 - 54 = 412.
        _label.width = _background.width - 112;
        _label.transform.localPosition = new Vector3((_label.width / -2), ((_vector2.y - 148) / 2) - 54, 0);
        _label.text = DialogMessage;
        // The tween is queued through UpdateManager instead of starting here.
        Mineria.Utils.UpdateManager.BeginInvoke(delegate() {
            _OnLayoutReady(_vector2, _background);
        });
    }

    /// <summary>
    /// The panel starts just past the right edge of the screen and slides in to rest against it, as
    /// SlotPanelDialog slides in its side panel.
    /// </summary>
    private void _OnLayoutReady(Vector2 screenSize, UISprite background)
    {
        TweenPosition.Begin(DialogObject, 0.2f, new Vector3((screenSize.x / 2) - (background.width / 2), 0, DialogObject.transform.localPosition.z));
    }

    public static MessageDialog4 Create(string dialogTitle, string dialogMessage)
    {
        return UIDialog.CreateDialog<MessageDialog4>(GameViewHelper.GetRootObject(), "ErrorDialog", dialogTitle, dialogMessage);
    }
}
