/*
 * Shows a small anchored popup for one guild with two buttons: a join-or-apply action chosen by
 * the guild's join type, and a profile button handled by the owning guild dialog. Show creates the
 * popup under the root object, passing the rect, guild and guild dialog on to _InitializeDialog.
 * Every press closes the popup before acting. Only a direct join reopens the guild dialog, once
 * its request completes.
 */
using Mineria.GUI;
using SH.GUI.Dialog;
using UnityEngine;

public sealed class GuildJoinDialog : AnchoredPopupDialog
{
    private GuildDialog _WorldChatDialog;
    private Guild _GuildInfo;

    public GuildJoinDialog()
    {
    }

    void OnApplyButtonClick()
    {
        // Closing comes before the request, and unlike the join path no completion callback
        // refreshes the guild dialog afterwards.
        CloseDialog();
        Guild.RequestJoinGuild(_GuildInfo);
    }

    void OnJoinButtonClick()
    {
        CloseDialog();
        Guild.RequestJoinGuildThen(_GuildInfo, OnJoinCompleted);
    }

    void OnProfileButtonClick()
    {
        CloseDialog();
        _WorldChatDialog.ShowGuildPublicProfile(_GuildInfo);
    }

    protected void _InitializeDialog(UnityEngine.Rect rect, Guild info, GuildDialog guildDialog)
    {
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;
        _WorldChatDialog = guildDialog;
        _GuildInfo = info;

        AnchoredPopupDialog.ButtonSpec[] buttons = new AnchoredPopupDialog.ButtonSpec[2];
        // Join type 0 gets the direct-join button; any other value gets the apply button.
        if (_GuildInfo.JoinType == 0)
        {
            buttons[0] = new AnchoredPopupDialog.ButtonSpec { ObjectPath = StringTable.Get(-474659179), OnPressed = OnJoinButtonClick, OnFound = SetupJoinButton };
        }
        else
        {
            buttons[0] = new AnchoredPopupDialog.ButtonSpec { ObjectPath = StringTable.Get(-474658997), OnPressed = OnApplyButtonClick, OnFound = SetupApplyButton };
        }
        buttons[1] = new AnchoredPopupDialog.ButtonSpec { ObjectPath = StringTable.Get(-474649117), OnPressed = OnProfileButtonClick };

        SetMessage(Localization.Get(StringTable.Get(-474658629)));
        LayoutPopup(rect, CreateButtons(DialogObject, buttons), 16f, 12f, 20f, 6f, AnchoredPopupDialog.ArrowSide.Top);
    }

    public static GuildJoinDialog Show(Rect rect, Guild info, GuildDialog guildDialog)
    {
        return UIDialog.CreateDialog<GuildJoinDialog>(GameViewHelper.GetRootObject(), "GuildEnterDialog", rect, info, guildDialog);
    }

    void OnJoinCompleted()
    {
        _WorldChatDialog.ReopenDialog();
    }

    void SetupJoinButton(GameObject buttonObject)
    {
        if (Player.Current.Level < _GuildInfo.PowerLvRequired)
        {
            buttonObject.GetComponent<UISprite>().spriteName = StringTable.Get(-474624883);
        }
    }

    void SetupApplyButton(GameObject buttonObject)
    {
        // Join type 2, or a player level below the guild's requirement, changes the sprite, but
        // the button stays wired to OnApplyButtonClick.
        if (_GuildInfo.JoinType == 2 || Player.Current.Level < _GuildInfo.PowerLvRequired)
        {
            buttonObject.GetComponent<UISprite>().spriteName = StringTable.Get(-474624883);
        }
    }
}
