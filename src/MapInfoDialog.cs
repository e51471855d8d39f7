/// <summary>
/// Shows a map cell's name as a light-dismiss tooltip near the bottom of the screen. Show hands the
/// cell and dismiss layer to UIDialog.CreateDialog, and _InitializeDialog takes the same two values
/// to set the dialog's fields and fill its label.
/// </summary>
public sealed class MapInfoDialog : Mineria.GUI.UIDialog {
    public MapInfoDialog() {}
    protected void _InitializeDialog(SH.Model.MapCell cell, int dismissLayer) {
        _animation = Mineria.GUI.UIDialog.AnimationType.None;
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
        _lightDismissLayer = dismissLayer;
        // A march cell with an army gets a formatted label that combines a localized word with the
        // army's name. Every other cell, including a march with no army, shows cell.Name.
        if (cell.Type == SH.Model.MapCell.MAP_CELL_TYPE_MARCH && cell.Army != null) {
            MineriaExtensions.GetChild<UILabel>(DialogObject, StringTable.igx(-474642339)).text = string.Format(StringTable.igx(-474641738), Localization.Get(StringTable.igx(-474652620)), cell.Army.Name);
        } else {
            MineriaExtensions.GetChild<UILabel>(DialogObject, StringTable.igx(-474642339)).text = cell.Name;
        }
        // It uses the same placement as the building tooltip: half the screen height down, then
        // 240 up.
        DialogObject.transform.localPosition = new UnityEngine.Vector3(0f, AppEnvironment.GetManualScreenSize().y / -2f + 240f, DialogObject.transform.localPosition.z);
    }
    public static MapInfoDialog Show(SH.Model.MapCell cell, int dismissLayer) {
        return Mineria.GUI.UIDialog.CreateDialog<MapInfoDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474667487), cell, dismissLayer);
    }
}
