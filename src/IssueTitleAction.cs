/// <summary>
/// Map action for issuing a title to the lord of the selected cell. It appears only when titles are
/// enabled, the cell is a homeland of Type 1 with a lord and the player's guild rank is exactly 5;
/// it is greyed when CanIssueTitle fails or the lord is not eligible, and pressing it opens
/// LordMembersDialog or shows the matching error code.
/// </summary>
public sealed class IssueTitleAction : MapCellControl {
    public IssueTitleAction(UnityEngine.GameObject parent, SH.GUI.Dialog.MapActionDialog dialog) : base(StringTable.Get(-474630431), parent, dialog) {
    }
    protected override bool _CanActivate() {
        bool available = GameSettings2.Current.EnableTitle && GetSelectedCell() != null && GetSelectedCell().IsHomeland && GetSelectedCell().Type == 1 && GetSelectedCell().Lord != null && (Player.Current.GuildInfo != null && Player.Current.GuildInfo.GuildRank == 5);
        if (available) {
            MineriaExtensions.Grayscale(UIObject, !CanIssueTitle() || !GetSelectedCell().Lord.IsEligibleForTitle);
        }
        return available;
    }
    protected override void _OnActivate() {
        if (GetSelectedCell().Lord.IsEligibleForTitle) {
            if (CanIssueTitle()) {
                LordMembersDialog.Show(GetSelectedCell().Lord);
            } else {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_NO_TITLE_PERMISSION);
            }
        } else {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_TITLE_ALREADY_ISSUED);
        }
    }
    private bool CanIssueTitle() {
        bool allowed = false;
        if (GetSelectedCell().Lord != null) {
            SH.Model.LordInfo self = SH.Model.LordInfo.FromUser(Player.Current);
            // The player's highest title authorization on the cell's continent must be at least
            // the lord's; 3 against 2 passes, 2 against 3 does not.
            if (self.GetMaxTitleAuthorization(GetSelectedCell().Continent) >= GetSelectedCell().Lord.GetMaxTitleAuthorization(GetSelectedCell().Continent)) {
                System.Collections.Generic.List<ItemInfo2> titles = self.GetTitles(GetSelectedCell().Continent);
                if (titles != null && titles.Count > 0) {
                    // At least one title on that continent is required; a lord of the player's own
                    // faction then suffices, while any other faction also needs a title of tier 1.
                    if (Player.Current.Faction == GetSelectedCell().Lord.Faction) {
                        allowed = true;
                    } else {
                        foreach (ItemInfo2 title in titles) {
                            if (title.tier == 1) {
                                allowed = true;
                                break;
                            }
                        }
                    }
                }
            }
        }
        return allowed;
    }
}
