/*
 * Anchored popup for a building with a close button and a title, laid out around the given
 * rectangle. On a later update it opens a HintDialog for the building's map entity inside the
 * popup. The hint is closed when it is replaced or when the popup is destroyed.
 */
using SH.Model; // MapEntity
using SH.GUI.Dialog; // MapInfoDialogMode
using Mineria.GUI;
using UnityEngine;

public sealed class SelectionDialog : AnchoredPopupDialog {
#pragma warning disable 0169, 0414
  private Building building;
  private HintDialog hint;
#pragma warning restore 0169, 0414
  public SelectionDialog() {
  }
  protected void _InitializeDialog(Rect a, Building b) {
    _backgroundMode = BackgroundMode.LightDismiss;
    _fullScreenEffect = FullScreenEffect.Disabled;
    _animation = AnimationType.Expand;
    building = b;
    // Create close button
    var c = AnchoredPopupDialog.CreateButtons(DialogObject, new AnchoredPopupDialog.ButtonSpec() {
      // Normal close button
      ObjectPath = "Close",
      OnPressed = () => CloseDialog()
    });
    // Create title
    SetMessage(Localization.Get("GIF_GIFT_DIALOG_TITLE"));
    // The layout result is passed on to the hint so it can be placed against the popup.
    var d = LayoutPopup(a, c, 16.0f, 12.0f, 20.0f, 6.0f, AnchoredPopupDialog.ArrowSide.Rectangle);
    // The hint is created on a later update, and any earlier hint is closed first so only one
    // stays open.
    Mineria.Utils.UpdateManager.BeginInvoke(() => {
      var e = building.Entity as MapEntity;
      if (hint != null) {
        hint.CloseDialog();
        hint = null;
      }
      hint = Mineria.GUI.UIDialog.CreateDialog<HintDialog>(DialogObject, new object[] {
        e, 370, (e.IsOwned ? MapInfoDialogMode.OPEN_FOR_MAP : MapInfoDialogMode.LIGHT_DISMISS) | MapInfoDialogMode.NO_ACTIONS, d
      });
    });
  }
  protected override void _DestroyDialog() {
    // The hint is a child dialog, so it is closed here before the popup itself is destroyed.
    if (hint != null) {
      hint.CloseDialog();
      hint = null;
    }
    base._DestroyDialog();
  }

  public static SelectionDialog Show(Rect a, Building b) {
    return CreateDialog<SelectionDialog>(GameViewHelper.GetRootObject(), "Dialog/IconDialog", a, b);
  }
}
