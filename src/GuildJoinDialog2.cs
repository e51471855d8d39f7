/// <summary>
/// Popup for a guild showing a join option chosen by JoinType, plus a details button.
/// </summary>
public sealed class GuildJoinDialog2 : AnchoredPopupDialog
{
    Mineria.GUI.UIDialog __parentDialog;
    Guild _hof;

    void __onAction()
    {
        //- Check.
        CloseDialog();
        // Closes first, then joins only if the player has no guild; otherwise it shows the
        // already-joined error.
        if (Player.Current.GuildInfo == null)
        {
            Guild.RequestJoinGuildThen(_hof, null);
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_ALREADY_JOINED);
        }
    }

    void __onCreateAlliance()
    {
        //- Check.
        CloseDialog();
        if (Player.Current.GuildInfo == null)
        {
            // Takes the other join path, used for JoinType 1.
            Guild.RequestJoinGuild(_hof);
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_ALREADY_JOINED);
        }
    }

    void __onMore()
    {
        //- Go to the alliance dialog tab.
        CloseDialog();
        // Opens the guild dialog on the host of the dialog that opened this popup; that dialog
        // must not be null.
        SH.GUI.Dialog.GuildDialog.Show(__parentDialog.Host, _hof);
    }

    /// <summary>
    /// Initializes the dialog.
    /// </summary>
    /// <param name="bounds">The bounds from which the dialog draws.</param>
    /// <param name="hofi">The guild to show.</param>
    /// <param name="parentDialog">The dialog that opened this one.</param>
    protected void _InitializeDialog(UnityEngine.Rect bounds, Guild hofi, Mineria.GUI.UIDialog parentDialog)
    {
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;

        __parentDialog = parentDialog;
        _hof = hofi;

        //- Set the header.
        SetMessage(Localization.Get(StringTable.Get(-474658629)));
        System.Collections.Generic.List<AnchoredPopupDialog.ButtonSpec> buttonOptionList = new System.Collections.Generic.List<AnchoredPopupDialog.ButtonSpec>();

        //- Set the first option.
        switch (hofi.JoinType)
        {
            // JoinType 0 and 1 give different join buttons; any other value adds no join button,
            // leaving only the details button.
            case 0:
                buttonOptionList.Add(new AnchoredPopupDialog.ButtonSpec()
                {
                    ObjectPath = StringTable.Get(-474659179),
                    OnPressed = __onAction,
                    OnFound = (d) =>
                    {
                        // The button is greyed out when the player is already in a guild or
                        // belongs to another faction; pressing it still runs the handler.
                        MineriaExtensions.Grayscale(d, Player.Current.GuildInfo != null || _hof.Faction != Player.Current.Faction);
                    }
                });
                break;
            case 1:
                buttonOptionList.Add(new AnchoredPopupDialog.ButtonSpec()
                {
                    ObjectPath = StringTable.Get(-474658997),
                    OnPressed = __onCreateAlliance,
                    OnFound = (d) =>
                    {
                        MineriaExtensions.Grayscale(d, Player.Current.GuildInfo != null || _hof.Faction != Player.Current.Faction);
                    }
                });
                break;
        }

        //- Set the remainder.
        buttonOptionList.AddRange(new AnchoredPopupDialog.ButtonSpec[]
        {
            new AnchoredPopupDialog.ButtonSpec() { ObjectPath = StringTable.Get(-474649117), OnPressed = __onMore },
        });

        //- Create contents.
        LayoutPopup(bounds, CreateButtons(DialogObject, buttonOptionList.ToArray()), 16f, 12f, 20f, 6f, AnchoredPopupDialog.ArrowSide.Auto);
    }

    /// <summary>
    /// Creates the dialog.
    /// </summary>
    /// <param name="bounds">The bounds from which the dialog draws.</param>
    /// <param name="hofi">The guild to show.</param>
    /// <param name="parentDialog">The dialog that opened this one.</param>
    /// <returns>The created dialog.</returns>
    public static GuildJoinDialog2 Create(UnityEngine.Rect bounds, Guild hofi, Mineria.GUI.UIDialog parentDialog)
    {
        // Bounds, guild and parent dialog are passed in the order _InitializeDialog takes them.
        return (Mineria.GUI.UIDialog.CreateDialog<GuildJoinDialog2>(GameViewHelper.GetRootObject(), StringTable.Get(-474624522), bounds, hofi, parentDialog));
    }
}
