using System;
using Mineria.GUI;
using Mineria.Network;
using SH.GUI.Dialog;
using UnityEngine;

/// <summary>
/// The dialog used to interact with a guild.
/// </summary>
public sealed class GuildExitDialog : AnchoredPopupDialog
{
    /// <summary>
    /// The guild dialog.
    /// </summary>
    private GuildDialog parent;

    /// <summary>
    /// The guild information.
    /// </summary>
    private Guild guild;

    /// <summary>
    /// Sends the request for the specific guild.
    /// </summary>
    private void JoinGuild()
    {
        // The popup closes before the request is sent, so the result is reported in a separate
        // message dialog.
        CloseDialog();
        new GuildMembersRequest2().WithRequest(new ProfileUpdateRequest() { Build = guild.Id })
            .SetDeferredHandler(new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback(ParseJoinResult));
    }

    /// <summary>
    /// Show the guild profile.
    /// </summary>
    private void ShowGuildProfile()
    {
        // The popup closes first so it does not stay on top of the profile.
        CloseDialog();
        parent.ShowGuildPublicProfile(guild);
    }

    /// <summary>
    /// Initalizes the dialog.
    /// </summary>
    /// <param name="rect">The rect.</param>
    /// <param name="input">The guild.</param>
    /// <param name="parent">The parent.</param>
    protected void _InitializeDialog(Rect rect, Guild input, GuildDialog parent)
    {
        // A tap outside closes the popup, and no full-screen effect is applied.
        _backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        // The parent and guild must be set before the buttons exist, because both handlers read
        // them.
        this.parent = parent;
        this.guild = input;

        UIWidget[] buttons = CreateButtons(DialogObject, new ButtonSpec[] {
            new ButtonSpec { ObjectPath = "JoinButton", OnPressed = this.JoinGuild },
            new ButtonSpec { ObjectPath = "ViewGuildButton", OnPressed = ShowGuildProfile } });
        this.SetMessage(Localization.Get("BROWSE_GUILDS_VIEW"));
        // The number arguments are layout spacing values for the popup and its arrow.
        this.LayoutPopup(rect, buttons, 16f, 12f, 20f, 6f, ArrowSide.HORIZONTAL);
    } // End of method: _InitializeDialog

    /// <summary>
    /// Shows the guild dialog.
    /// </summary>
    /// <param name="rect">The rect.</param>
    /// <param name="guild">The guild.</param>       
    /// <param name="parent">The parent.</param>
    public static GuildExitDialog Open(Rect rect, Guild guild, GuildDialog parent)
    {
        // CreateDialog passes rect, guild and parent on to _InitializeDialog.
        return UIDialog.CreateDialog<GuildExitDialog>(GameViewHelper.GetRootObject(), "Dialog.VisitGuild", rect, guild, parent);
    }

    /// <summary>
    /// Parses the join result
    /// </summary>
    /// <param name="response">The response</param>
    /// <param name="socket">The socket</param>
    private void ParseJoinResult(PlayerSyncResponse response, ManagedSocket socket)
    {
        if (BaseResponse.SUCCESS(response))
        {
            // The message format needs two placeholders, for the guild name and then its short
            // code.
            MessageDialog2.ShowMessage(String.Format(Localization.Get("GUILD_JOINED_INFO"), guild.Name, guild.ShortCode));
        }
    }
} // End of class: GuildExitDialog
