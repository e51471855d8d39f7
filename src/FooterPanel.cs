/// <summary>
/// The last section of the referral popups; it keeps the width and position its owner gives it.
/// </summary>
internal sealed class FooterPanel : Mineria.Data.DisposableObject {
    private UIWidget widget;
    public FooterPanel(UIWidget root) {
        widget = root;
    }
    public UIWidget GetWidget() {
        return widget;
    }
    /// <summary>
    /// Re-anchors the section's children after its owner has resized or moved it.
    /// </summary>
    public void Refresh() {
        WidgetLayoutHelper.ResetAnchors(widget.gameObject);
    }
    protected override void _DisposeInternal() {}
}
