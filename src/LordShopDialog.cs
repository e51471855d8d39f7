/*
 * Shop page listing three guild item badges: donation, prestige and capacity. Each badge shows the
 * stock of one resource, and a tap opens the item selection for category 9 with the matching
 * index. The back action rebuilds this dialog for the same lord. OpenDialog creates the dialog and
 * hosts it straight away.
 */
using UnityEngine;
using SH.Model;
using Mineria.GUI;

public sealed class LordShopDialog : ControlGridDialog
{
    LordInfo player;

    public LordShopDialog()
    {
    }

    public override IHostedDialogBackAction BackAction
    {
        get
        {
            // Going back creates a new instance through CreateGuildDialog instead of reusing this
            // one.
            return new SimpleGoBackAction(this.CreateGuildDialog, base.GetType());
        }
    }

    protected override void _InitializeBadges(GameObject parent, object data)
    {
        // Cast with "as", so data that is not a LordInfo leaves player null.
        this.player = data as LordInfo;
        this.SetTitle(Localization.Get("G080"));

        this.layoutMode = GridLayoutMode.Single;
        this.stretchCells = true;
        this.isLocked = true;
        this.hasResourceHeader = false;

        var donateBadge = new ArmyInfoPanel(parent);
        donateBadge.SetLabelText(Localization.Get("G066"));
        // The donation and capacity prefabs are scaled down to 0.42 and 0.45, while the prestige
        // prefab keeps its loader's scale.
        donateBadge.UIObject.GetComponent<Mineria.GUI.UIPrefabLoader>().Scale = Vector3.one * 0.42f;
        donateBadge.SetPrefab("Guild_Donation_Normal");
        // The badge counts come from resources 2, 0 and 1, the same indexes the matching click
        // handlers pass on.
        donateBadge.DetailView.SetBadgeCount(ResourceStock.Current.GetResourceCount(2));
        MineriaExtensions.GetEventListener(donateBadge.UIObject).onClick = this.GuildDonation;
        this.controls.Add(donateBadge);

        var prestigeBadge = new ArmyInfoPanel(parent);
        prestigeBadge.SetLabelText(Localization.Get("G065"));
        prestigeBadge.SetPrefab("Guild_Donation_Prestige");
        prestigeBadge.DetailView.SetBadgeCount(ResourceStock.Current.GetResourceCount(0));
        MineriaExtensions.GetEventListener(prestigeBadge.UIObject).onClick = this.GuildPrestige;
        this.controls.Add(prestigeBadge);

        var capacityBadge = new ArmyInfoPanel(parent);
        capacityBadge.SetLabelText(Localization.Get("G064"));
        capacityBadge.UIObject.GetComponent<Mineria.GUI.UIPrefabLoader>().Scale = Vector3.one * 0.45f;
        capacityBadge.SetPrefab("Guild_Donation_Capacity");
        capacityBadge.DetailView.SetBadgeCount(ResourceStock.Current.GetResourceCount(1));
        MineriaExtensions.GetEventListener(capacityBadge.UIObject).onClick = this.GuildCapacity;
        this.controls.Add(capacityBadge);
    }

    IHostedDialog CreateGuildDialog(IHostingDialog host, IHostedDialog dialog)
    {
        return UIDialog.CreateDialog<LordShopDialog>(host, "__join_dlg", this.player);
    }

    public static LordShopDialog OpenDialog(IHostingDialog host, LordInfo player)
    {
        // Uses the same "__join_dlg" name as the back action, so both paths build the same dialog.
        var dlg = UIDialog.CreateDialog<LordShopDialog>(host, "__join_dlg", player);
        host.HostDialog(dlg);
        return dlg;
    }

    void GuildDonation(GameObject obj)
    {
        // Category 9 is shared by all three handlers; only the index differs, as 2, 0 and 1.
        ItemSelectionDialog.Create(this._host, 9, 2, this.player, ItemActionDialog2.ItemSource.Shop);
    }

    void GuildPrestige(GameObject obj)
    {        
        ItemSelectionDialog.Create(this._host, 9, 0, this.player, ItemActionDialog2.ItemSource.Shop);
    }

    void GuildCapacity(GameObject obj)
    {
        ItemSelectionDialog.Create(this._host, 9, 1, this.player, ItemActionDialog2.ItemSource.Shop);
    }
}
