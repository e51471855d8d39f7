/*
 * Shows a light-dismiss popup, anchored to a screen rect, that offers join, apply and view-details
 * actions for one guild. Each action closes the popup first. Join and apply both send a
 * ProfileUpdateRequest carrying the guild id and act only on the deferred response. View details
 * hands the guild back to the parent GuildDialog. A successful apply shows a localized
 * confirmation with the guild's name and short code, and a successful join copies the response
 * into the current player and reopens the parent dialog.
 */
using System;
using UnityEngine;
using Mineria.GUI;
using Mineria.Network;
using SH.GUI.Dialog;

public sealed class GuildActionDialog : AnchoredPopupDialog
{
	private GuildDialog parentDialog;
	private Guild guild;

  //Apply
  private void ApplyToGuild()
    {
        //closing info dialog
        CloseDialog();

        // Only the deferred handler is attached, and it is the one that receives the response. The
        // response handlers below act only when it reports success.
        new RequestProcessor().WithRequest(new ProfileUpdateRequest { Build = guild.Id }).SetDeferredHandler(new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback(OnApplyResponse));
    }

    //Join guild
    private void JoinGuild()
    {
        //closing info dialog
        CloseDialog();

        // Same request as ApplyToGuild, but issued through UnitTrainingTask and answered by
        // OnJoinResponse.
        new UnitTrainingTask().WithRequest(new ProfileUpdateRequest { Build = guild.Id }).SetDeferredHandler(new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback(OnJoinResponse));
    }

    //Show details
    private void ShowDetails()
    {
        //closing info dialog
        CloseDialog();

        parentDialog.ShowGuildPublicProfile(guild);
    }

    protected void _InitializeDialog(Rect rect, Guild targetGuild, GuildDialog dialog)
    {
        _backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;

        this.parentDialog = dialog;

        this.guild = targetGuild;

        // Each spec ties a child object path in the dialog prefab to an action, and the widgets
        // returned here are the ones LayoutPopup arranges against the anchor rect.
        UIWidget[] rightButtons = AnchoredPopupDialog.CreateButtons(DialogObject, new AnchoredPopupDialog.ButtonSpec[]
		{
			new AnchoredPopupDialog.ButtonSpec
			{
				ObjectPath = "join_buttonGroup",
				OnPressed = new Action(JoinGuild)
			},
			new AnchoredPopupDialog.ButtonSpec
			{
				ObjectPath = "apply_buttonGroup",
				OnPressed = new Action(this.ApplyToGuild)
			},
			new AnchoredPopupDialog.ButtonSpec
			{
				ObjectPath = "view_buttonGroup",
				OnPressed = new Action(ShowDetails)
			}
		});

        this.SetMessage(Localization.Get("Guild_Public_Short"));
        this.LayoutPopup(rect, rightButtons, 16f, 12f, 20f, 6f, AnchoredPopupDialog.ArrowSide.Top);
    }

    public static GuildActionDialog CreateGuildDialog(Rect anchorRect, Guild targetGuild, GuildDialog dialog)
    {
        // The anchor rect, the guild and the parent dialog are passed in the same order
        // _InitializeDialog takes them.
        return UIDialog.CreateDialog<GuildActionDialog>(GameViewHelper.GetRootObject(), "dialog_guild_joinApply", anchorRect, targetGuild, dialog);
    }

    // request handlers
    void OnApplyResponse(PlayerSyncResponse response, ManagedSocket socket)
    {
        if (BaseResponse.SUCCESS(response))
        {
            MessageDialog2.ShowMessage(string.Format(Localization.Get("Guild_Applied_Message"), guild.Name, guild.ShortCode));
        }
    }

    void OnJoinResponse(PlayerSyncResponse response, ManagedSocket socket)
    {
        if (BaseResponse.SUCCESS(response))
        {
            // Player state is written from the response before ReopenDialog runs.
            Player.Current.CurrentGuild = response.Troops;
            Player.Current.GuildInfo = response.Guild;

            if (response.HasCooldown)
            {
                // Only a response that reports a cooldown sends the span from the player's
                // registration time to the current server time to analytics.
                AnalyticsTracker2.GetInstance().TrackSpan(ServerClock.GetServerNow() - Player.Current.registeredAt);
            }

            // The guild and parentDialog fields stay set after CloseDialog, which is why both
            // handlers can still use them here.
            parentDialog.ReopenDialog();
        }
    }
}
