/*
 * Builds a grid dialog for one lord with two panels, each showing a badge count from the current
 * resource stock and opening an item selection when clicked. OpenDialog creates the dialog with
 * the lord data and hosts it. _InitializeBadges then reads that data back from its param and
 * stores it. The back action and both click handlers reuse the stored value.
 */
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed class LordInfoDialog : ControlGridDialog
{
    LordInfo lordInfo;

    public LordInfoDialog()
    {
    }

    /// <summary>
    /// Going back builds a fresh dialog through CreateHostedDialog instead of reusing this
    /// instance, keyed by this dialog's type.
    /// </summary>
    public override Mineria.GUI.IHostedDialogBackAction BackAction { get { return new Mineria.GUI.SimpleGoBackAction(CreateHostedDialog, this.GetType()); } }

    protected override void _InitializeBadges(UnityEngine.GameObject objContainer, object param)
    {
        // A param that is not a LordInfo leaves lordInfo null, and the click handlers and back
        // action pass that null on.
        lordInfo = param as LordInfo;

        SetTitle(Localization.Get("GuildMemberDetail"));

        layoutMode = ControlGridDialog.GridLayoutMode.Default;
        stretchCells = true;
        isLocked = true;
        hasResourceHeader = false;

        var groundPanel = new ArmyInfoPanel(objContainer);
        groundPanel.SetLabelText(Localization.Get("CheckMemberGround"));
        groundPanel.SetPrefab("DeveloperInfoEditButton");
        // The id used here for the badge count, 2 for this panel and 6 for the next, is the same
        // id its click handler passes to ItemSelectionDialog.Create.
        groundPanel.DetailView.SetBadgeCount(ResourceStock.Current.GetAttributeCount(2));
        MineriaExtensions.GetEventListener(groundPanel.UIObject).onClick = OnCheckMemberGroundClick;
        controls.Add(groundPanel);

        var armyPanel = new ArmyInfoPanel(objContainer);
        armyPanel.SetLabelText(Localization.Get("CheckAlicanceArmy"));
        armyPanel.SetPrefab("PersonalState");
        armyPanel.DetailView.SetBadgeCount(ResourceStock.Current.GetAttributeCount(6));
        MineriaExtensions.GetEventListener(armyPanel.UIObject).onClick = OnCheckMemberArmyClick;
        controls.Add(armyPanel);
    }

    public static LordInfoDialog OpenDialog(Mineria.GUI.IHostingDialog parentDialog, LordInfo lordData)
    {
        var dialog = UIDialog.CreateDialog<LordInfoDialog>(parentDialog, "GuildMemberDialog", lordData);
        parentDialog.HostDialog(dialog);
        return dialog;
    }

    Mineria.GUI.IHostedDialog CreateHostedDialog(Mineria.GUI.IHostingDialog parentDialog, Mineria.GUI.IHostedDialog oldDialog)
    {
        var dialog = UIDialog.CreateDialog<LordInfoDialog>(parentDialog, "GuildMemberDialog", lordInfo);
        return dialog;
    }

    void OnCheckMemberGroundClick(GameObject btnObj)
    {
        ItemSelectionDialog.Create(this._host, 2, -1, lordInfo, ItemActionDialog2.ItemSource.Shop);
    }

    void OnCheckMemberArmyClick(GameObject btnObj)
    {
        ItemSelectionDialog.Create(this._host, 6, -1, lordInfo, ItemActionDialog2.ItemSource.Shop);
    }
}
