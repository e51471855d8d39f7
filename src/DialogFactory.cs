/// <summary>
/// Shows a building's label as a light-dismiss tooltip near the bottom of the screen. CreateFor
/// asks UIDialog.CreateDialog for a DialogFactory under the game's root object, passing the same
/// building and dismiss layer that _InitializeDialog takes. _InitializeDialog sets the display
/// fields, fills the label and positions the dialog.
/// </summary>
public sealed class DialogFactory : Mineria.GUI.UIDialog {
    public DialogFactory() {}
    /// <summary>
    /// A light-dismiss tooltip with no animation. Buildings whose Info.Category is 3 or 4 show only the
    /// name; all others show name and level.
    /// </summary>
    protected void _InitializeDialog(Building building, int dismissLayer) {
        _animation = Mineria.GUI.UIDialog.AnimationType.None;
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
        _lightDismissLayer = dismissLayer;
        UILabel child = MineriaExtensions.GetChild<UILabel>(DialogObject, StringTable.igx(-474642339));
        if (building.Info.Category != 3 && building.Info.Category != 4) {
            child.text = string.Format(Localization.Get(StringTable.igx(-474651298)), building.Info.Name, building.Level);
        } else {
            child.text = building.Info.Name;
        }
        // The y value is minus half the manual screen height plus 240, so a height of 1136 gives
        // -568 + 240 = -328. The existing z is kept.
        DialogObject.transform.localPosition = new UnityEngine.Vector3(0f, AppEnvironment.GetManualScreenSize().y / -2f + 240f, DialogObject.transform.localPosition.z);
    }
    public static DialogFactory CreateFor(Building building, int dismissLayer) {
        return Mineria.GUI.UIDialog.CreateDialog<DialogFactory>(GameViewHelper.GetRootObject(), StringTable.igx(-474654768), building, dismissLayer);
    }
}
