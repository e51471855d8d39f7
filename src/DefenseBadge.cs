using UnityEngine;

public sealed class DefenseBadge : ClickableControl
{
    public DefenseBadge(GameObject root, BuildingDialog dialog)
        : base(StringTable.igx(-474629549), root, dialog)
    {
    }

    protected override bool CanActivate()
    {
        // Shown only for a defense building in state 1 whose target has state of 0 and whose health
        // is below its maximum.
        return this.GetSourceData() != null && this.GetSourceData().State == 1L && this.GetSourceData().Info.IsDefense && this.ResolveTarget().state == 0 && this.GetSourceData().Health < this.GetSourceData().Info.Footprint.Health;
    }

    protected override void OnActivated()
    {
        // Opens the repair-all dialog on the dismissable layer.
        this.controller.ShowDialog(BuildingDialog2.CreateRepairAllDialog(this.ResolveTarget(), this.controller.LightDismissLayer));
    }
}
