/*
 * Small menu of three buttons for a map cell. Tapping a button opens MapCellDialog4 for that cell
 * with option 0, 1 or 2, placed over the tapped button. Show builds the menu from a prefab named
 * in StringTable. _InitializeDialog stores the cell, sets a light-dismiss background with no
 * animation or full-screen effect, and binds the three buttons.
 */
using Mineria.GUI;
using SH;
using SH.Model;
using UnityEngine;

public sealed class MapCellMenuDialog : Mineria.GUI.UIDialog
{
    private SH.Model.MapCell cell;

    public MapCellMenuDialog()
    {
    }

    private void OpenCellDialog(UnityEngine.GameObject button, int option)
    {
        // The button's world position goes through the camera of the UICamera handling the click
        // and is divided by the manual UI scale. The result is a 160 by 160 rect centred on that
        // point: a point at (200, 150) gives a rect starting at (120, 70).
        UnityEngine.Vector3 screenPoint = UICamera.current.GetComponent<UnityEngine.Camera>().WorldToScreenPoint(button.transform.position) / AppEnvironment.GetManualScale();
        MapCellDialog4.CreateCellDialog(new UnityEngine.Rect(screenPoint.x - 80f, screenPoint.y - 80f, 160f, 160f), cell, option);
    }

    protected void _InitializeDialog(SH.Model.MapCell mapCell, int lightDismissLayer)
    {
        _animation = Mineria.GUI.UIDialog.AnimationType.None;
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
        _lightDismissLayer = lightDismissLayer;
        cell = mapCell;
        GetEventListner(StringTable.GetString(-474658007)).onClick = new UIEventListener.VoidDelegate(OnFirstButtonClicked);
        GetEventListner(StringTable.GetString(-474658009)).onClick = new UIEventListener.VoidDelegate(OnSecondButtonClicked);
        GetEventListner(StringTable.GetString(-474644719)).onClick = new UIEventListener.VoidDelegate(OnThirdButtonClicked);
        // y is minus half the manual screen height plus 480, so a height of 1920 gives -480; z is
        // kept as it was.
        DialogObject.transform.localPosition = new UnityEngine.Vector3(0f, AppEnvironment.GetManualScreenSize().y / -2f + 480f, DialogObject.transform.localPosition.z);
    }

    public static MapCellMenuDialog Show(SH.Model.MapCell mapCell, int lightDismissLayer)
    {
        // The cell and layer passed here are the same values _InitializeDialog takes.
        return Mineria.GUI.UIDialog.CreateDialog<MapCellMenuDialog>(GameViewHelper.GetRootObject(), StringTable.GetString(-474657997), mapCell, lightDismissLayer);
    }

    /// <summary>
    /// Each handler looks its button up again by the same child name used for binding, so the popup
    /// anchors on that button whatever the sender is.
    /// </summary>
    private void OnFirstButtonClicked(UnityEngine.GameObject sender)
    {
        OpenCellDialog(MineriaExtensions.GetChild(DialogObject, StringTable.GetString(-474658007)), 0);
    }

    private void OnSecondButtonClicked(UnityEngine.GameObject sender)
    {
        OpenCellDialog(MineriaExtensions.GetChild(DialogObject, StringTable.GetString(-474658009)), 1);
    }

    private void OnThirdButtonClicked(UnityEngine.GameObject sender)
    {
        OpenCellDialog(MineriaExtensions.GetChild(DialogObject, StringTable.GetString(-474644719)), 2);
    }
}
