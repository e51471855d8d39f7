/*
 * Builds a small popup beside a given rectangle that offers four actions on another player, then
 * runs the one chosen. Show creates the dialog with the rectangle, the player and the source
 * dialog. _InitializeDialog stores the player and the source dialog, then lays out button specs
 * whose handlers read those stored fields. Each handler closes the popup before it acts on the
 * stored player.
 */
using System.Collections.Generic;
using Mineria;
using Mineria.GUI;
using SH.GUI.Dialog;
using SH.Model;
using UnityEngine;

/// <summary>
/// Represents a user interface dialog that displays a set of actions for a player.
/// </summary>
public sealed partial class LordActionDialog2 : AnchoredPopupDialog
{
    #region Fields

    /// <summary>
    /// Its Host receives the profile dialog that InternalNavigateToInspectorDialog opens.
    /// </summary>
    private UIDialog mFromDialog;
    private Player mLordInfo;

    #endregion

    #region Private Methods

    /// <summary>
    /// Handler of the first button: it passes the stored player to Guild.JoinGuildAsUser.
    /// OnJoinButtonFound sets whether this button looks greyed.
    /// </summary>
    private void InternalNavigateToMail()
    {
        CloseDialog();
        Guild.JoinGuildAsUser(mLordInfo);
    }

    private void InternalViewProfile()
    {
        CloseDialog();
        LordMessageDialog.Create(LordInfo.FromUser(mLordInfo));
    }

    private void InternalNavigateToInspectorDialog()
    {
        CloseDialog();
        LordProfileDialog.ShowInHostForPlayer(mFromDialog.Host, mLordInfo);
    }

    /// <summary>
    /// Acts on the player's current state: an ignored player is removed from the ignore list, and
    /// anyone else gets the send-message prompt. The fourth button's object path is chosen by the
    /// same IsUserIgnored test when the popup is built.
    /// </summary>
    private void InternalMessageLord()
    {
        CloseDialog();
        if (Player.Current.IsUserIgnored(mLordInfo.Id))
            Player.Current.RemoveIgnoredUser(mLordInfo.Name, mLordInfo.Id);
        else
            Player.Current.PromptSendMessage(mLordInfo.Name, mLordInfo.Id);
    }

    /// <summary>
    /// The invite button is greyed unless Guild.RequestLordJoin would send the invitation.
    /// </summary>
    private static void OnJoinButtonFound(GameObject buttonObject, Player lord)
    {
        // Example: the caller holds permission 2 and shares the faction, but the player already
        // has GuildInfo. The negated condition is then true, so the button is greyed.
        buttonObject.Grayscale(!(Player.Current.HasGuildPermission(2) && lord.Faction == Player.Current.Faction && lord.GuildInfo == null));
    }

    #endregion

    #region Protected

    /// <see cref="UIDialog"/>
    protected void _InitializeDialog(Rect rect, Player lord, UIDialog fromDialog)
    {
        this._backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        this._fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        mFromDialog = fromDialog;
        mLordInfo = lord;

        this.SetMessage(Localization.Get(StringTable.Get(-474659114)));

        List<AnchoredPopupDialog.ButtonSpec> tempButtonDefinition = new List<AnchoredPopupDialog.ButtonSpec>();
        // The buttons are passed to CreateButtons in this order. Only the first spec has an
        // OnFound callback, and that callback captures lord so it can grey the button.
        tempButtonDefinition.AddRange(new AnchoredPopupDialog.ButtonSpec[] {
            new AnchoredPopupDialog.ButtonSpec() { ObjectPath =  StringTable.Get(-474659026), OnPressed = InternalNavigateToMail, OnFound = buttonObject => OnJoinButtonFound(buttonObject, lord) },
            new AnchoredPopupDialog.ButtonSpec() { ObjectPath =  StringTable.Get(-474658834), OnPressed = InternalViewProfile },
            new AnchoredPopupDialog.ButtonSpec() { ObjectPath =  StringTable.Get(-474649117), OnPressed = InternalNavigateToInspectorDialog },
            new AnchoredPopupDialog.ButtonSpec() { ObjectPath = (Player.Current.IsUserIgnored(lord.Id) ? StringTable.Get(-474655228) : StringTable.Get(-474658868)), OnPressed = InternalMessageLord}
        });

        this.LayoutPopup(rect, AnchoredPopupDialog.CreateButtons(
				DialogObject,
                tempButtonDefinition.ToArray()),
            16,
            12,
            20,
			6,
			AnchoredPopupDialog.ArrowSide.UseHighlightButtonWidthIfAble);
    }

    #endregion

    #region Public Methods

    public static LordActionDialog2 Show(Rect rect, Player lord, UIDialog fromDialog)
    {
        return UIDialog.CreateDialog<LordActionDialog2>(GameViewHelper.GetRootObject(), StringTable.Get(-474624522), rect, lord, fromDialog);
    }

    #endregion
}
