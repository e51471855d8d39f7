public sealed class TechnologyResearchButton : ClickableControl {
    public TechnologyResearchButton(UnityEngine.GameObject root, BuildingDialog parentDialog) : base(StringTable.igx(-474630483), root, parentDialog) {
        UILabel component = MineriaExtensions.FindChildComponentByName<UILabel>(UIObject, StringTable.igx(-474622701));
        // The gem cost comes from GetRemainingSeconds at the current server time, or 0 when nothing is
        // researching. It is computed once at construction and not refreshed.
        long num;
        if (Player.Current.TechnologyInResearch != null) {
            num = Player.Current.TechnologyInResearch.GetRemainingSeconds(ServerClock.GetServerNow());
        } else {
            num = 0L;
        }
        long gemCost = num;
        component.text = gemCost.ToString(StringTable.igx(-474631807));
        UILabel label = component;
        UnityEngine.Color color;
        // Red marks a cost the player's gems cannot cover.
        if (Player.Current.Gem < gemCost) {
            color = UnityEngine.Color.red;
        } else {
            color = UnityEngine.Color.white;
        }
        label.color = color;
    }

    protected override bool CanActivate() {
        // Offered only on building type 10 that is not upgrading, when the target's state is 0 and a
        // research is in progress.
        return GetSourceData() != null && GetSourceData().BuildingType == 10L && !GetSourceData().IsUpgrading && ResolveTarget().state == 0 && Player.Current.TechnologyInResearch != null;
    }

    protected override void OnActivated() {
        // Research can end between building the button and clicking it, so null is checked again
        // here.
        if (Player.Current.TechnologyInResearch != null) {
            ResolveTarget().SpeedUpTechnology(Player.Current, GetSourceData(), Player.Current.TechnologyInResearch.BuildingId);
        }
    }
}
