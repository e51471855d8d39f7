/*
 * Anchored light-dismiss popup for a guild on the map, with one button that closes the popup and
 * opens the full dialog of that guild.
 */
using Mineria.Data;
using Mineria.GUI;
using SH.GUI.Dialog;
using SH.Model;
using UnityEngine;

/// <summary>
/// Guild popup dialog.
/// </summary>
public sealed class GuildDetailDialog : AnchoredPopupDialog
{

    /// <summary>
    /// The information.
    /// </summary>
    SH.Model.GuildInfo a_Info;

    /// <summary>
    /// Uses the GuildInfo stored by _InitializeDialog; the popup closes before the guild dialog
    /// loads.
    /// </summary>
    private void OnViewGuild()
    {
        this.CloseDialog();
        SH.GUI.Dialog.GuildDialog.LoadAndShow(this.a_Info.GuildID);
    }

    /// <summary>
    /// Initializes the dialog.
    /// </summary>
    /// <param name="inLocation">In location.</param>
    /// <param name="inInfo">In guild info.</param>
    protected void _InitializeDialog(Rect inLocation, GuildInfo inInfo)
    {
        this._backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        this._fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        this.a_Info = inInfo;
        this.SetMessage(Localization.Get("CoAllianceDialogTitle"));
        var wMenuArray = new System.Collections.Generic.List<ButtonSpec>();
        wMenuArray.AddRange(new ButtonSpec[] { new ButtonSpec { ObjectPath = "BTN_View_Guild", OnPressed = OnViewGuild },
      });

        // The button list is built from ButtonSpec entries, and the popup is placed at inLocation
        // with its arrow on the bottom side.
        this.LayoutPopup(inLocation, CreateButtons(base.DialogObject, wMenuArray.ToArray()), 16f, 12f, 20f, 6f, ArrowSide.Bottom);
    }

    /// <summary>
    /// Show the dialog.
    /// </summary>
    /// <param name="inLocation">Location.</param>
    /// <param name="inInfo">Info.</param>
    public static GuildDetailDialog CreateGuildDialog(Rect inLocation, GuildInfo inInfo)
    {
        // Location and info are passed as creation arguments, the same pair _InitializeDialog
        // takes.
        var result = UIDialog.CreateDialog<GuildDetailDialog>(GameViewHelper.GetRootObject(), "PFB_MapGuildDialog", new object[] { inLocation, inInfo });
        return result;
    }
}
