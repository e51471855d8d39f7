/*
 * Bottom-half light-dismiss dialog that lists armies in a virtualized list and shows the troops of
 * one army in an ArmyTroopDialog. _InitializeDialog sizes the window from the screen, binds the
 * list to an ObservableList of the armies and opens the details of the first army. Each click goes
 * through _OnClick, which replaces that details dialog and slides a marker to the clicked row.
 * Only one details dialog exists at a time, and both it and the list are destroyed with the
 * dialog.
 */
using Mineria;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Utils;
using Mineria.Network;
using SH.Model;
using UnityEngine;
public sealed class ArmyListDialog3 : UIDialog {
    private ArmyTroopDialog _armyDetailsControl;
    private VirtualizedListView _scroller;
    private ObservableList<Army> _data;
    private GameObject _positionTarget = null;
    private bool _clickable = false;
    public ArmyListDialog3() {}
    protected void _InitializeDialog(Army[] armies, bool clickable) {
        this._animation = AnimationType.None;
        this._backgroundMode = BackgroundMode.LightDismiss;
        this._fullScreenEffect = FullScreenEffect.BottomHalf;
        this._clickable = clickable;
        this._data = new ObservableList<Army>();
        this._data.AddRange(armies);
        var bounds = AppEnvironment.GetManualScreenSize();
        // The dialog sits half a screen below centre; e.g. a 720-high screen puts it at y -360.
        this.DialogObject.transform.localPosition = new Vector3(0f, bounds.y / -2f, this.DialogObject.transform.localPosition.z);
        var window = DialogObject.FindChildComponentByName<UIWidget>("Window");
        window.width = (int)bounds.x - 160;
        window.transform.localPosition = new Vector3(0f, window.height / -2, 0f);
        var container = DialogObject.GetChild<UIWidget>("Controls", "Backdrop");
        // The container is shifted by half the list width; e.g. a 1120-wide window gives x
        // (1120-160)/-2 = -480.
        container.transform.localPosition = new Vector3((window.width - 160) / -2, 0f, 0f);
        this._positionTarget = container.GetChild("PositionTarget");
        WidgetLayoutHelper.ResetAnchors(DialogObject);
        this._scroller = DialogObject.GetChild<VirtualizedListView>("Controls", "Backdrop");
        this._scroller.Factory = new ListItemFactory2(new ArmyListItem.ArmyHandler(this._OnClick));
        this._scroller.ViewSize = new Vector2(window.width - 160, window.height);
        this._scroller.Data = this._data;
        // The window starts at -height/2 and tweens to +height/2 over 0.2 s, rising by its full
        // height.
        TweenPosition.Begin(window.gameObject, 0.2f, new Vector3(0f, window.height / 2, 0f));
        // Details open at once when clicks are disabled or the spy level is 6 or more. A clickable
        // list with spy levels 0 to 5 shows the message instead. armies must not be empty, since
        // armies[0] is read.
        if (this._clickable == false || Player.Current.SpyLevel > 5) {
            this._armyDetailsControl = ArmyTroopDialog.Open(armies[0].NameWithOwner, armies[0].Troops, (ITileProvider)Player.Current, this._lightDismissLayer, 32, null, this._clickable);
        }
        else {
            MessageDialog2.ShowMessage(Localization.Get("NOT_ENOUGH_SPY_LEVEL"));
        }
    }
    private void _OnClick(ArmyListItem detailsControl) {
        // The previous details dialog is destroyed first, so only one stays open.
        ResourceHelper.DestroyAndClear<ArmyTroopDialog>(ref this._armyDetailsControl);
        if (this._clickable == false || Player.Current.SpyLevel > 5) {
            this._armyDetailsControl = ArmyTroopDialog.Open(detailsControl.GetArmy().NameWithOwner, detailsControl.GetArmy().Troops, (ITileProvider)Player.Current, this._lightDismissLayer, 32, null, this._clickable);
        }
        else {
            MessageDialog2.ShowMessage(Localization.Get("NOT_ENOUGH_SPY_LEVEL"));
        }
        // The marker tweens to the clicked row's local position even when the message was shown
        // instead of the details.
        TweenPosition.Begin(this._positionTarget, 0.3f, detailsControl.UIObject.transform.localPosition);
    }
    protected override void _DestroyDialog() {
        ResourceHelper.DestroyAndClear<ArmyTroopDialog>(ref this._armyDetailsControl);
        ResourceHelper.DestroyAndClear<VirtualizedListView>(ref this._scroller);
        base._DestroyDialog();
    }
    public static ArmyListDialog3 Show(Army[] armies, bool clickable) {
        return UIDialog.CreateDialog<ArmyListDialog3>(GameViewHelper.GetRootObject(), "CountryKillDialog", armies, clickable);
    }
}
