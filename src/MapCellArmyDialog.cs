/*
 * Lists march targets for a map cell. It creates one MarchTargetControl per army whose distance is
 * above 0.001, sorts them by travel time and puts an optional entry for the player's own city
 * first, then arranges them in a scroll view. Controls that fail the distance check are released
 * at once, and the rest are disposed when the dialog is destroyed.
 */
using System;
using System.Collections.Generic;
using SH.Model;
using UnityEngine;

/// <summary>
/// 驻守军队
/// </summary>
public sealed class MapCellArmyDialog : Mineria.GUI.UIDialog
{
    /// <summary>
    /// 控件列表
    /// </summary>
    private List<Mineria.GUI.UIControl> controls;

    protected void _InitializeDialog(MapCell cell, List<Army> armies, CityBase ownCity, int layer)
    {
        _animation = AnimationType.None;
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;
        _lightDismissLayer = layer;

        // 军队列表
        var scrollView = DialogObject.GetChild<UIScrollView>("ScrollView");

        controls = new List<Mineria.GUI.UIControl>();
        for (int i = 0; i < armies.Count; i++)
        {
            var ctrl = new MarchTargetControl(scrollView.gameObject, armies[i], cell, cell.Type == MapCell.MAP_CELL_TYPE_TELEPORT, false);

            if (ctrl.GetDistance() > 0.001f) // 必须是有位置的军队才可以
            {
                controls.Add(ctrl);
            }
            else
            {
                // Rejected controls are released here, because only those added to controls get
                // disposed in _DestroyDialog.
                ResourceHelper.DestroyAndClear(ref ctrl);
            }
        }
        // 按行军时间排序
        controls.Sort(CompareByTravelSeconds);
        if (ownCity != null)
        {
            // The city entry is inserted after sorting, so it stays first regardless of its travel
            // time.
            controls.Insert(0, new MarchTargetControl(scrollView.gameObject, ownCity, cell, cell.Type == MapCell.MAP_CELL_TYPE_TELEPORT, false));
        }

        Mineria.GUI.UIControl.ArrangeControlsInScrollView(scrollView, controls, 920, 280, -20);

        // 调整底板位置
        DialogObject.transform.localPosition = new Vector3(0, AppEnvironment.GetManualScreenSize().y / -2 + 480, DialogObject.transform.localPosition.z);
    }

    protected override void _DestroyDialog()
    {
        for (int i = 0; i < controls.Count; i++)
        {
            controls[i].Dispose();
        }

        base._DestroyDialog();
    }

    public static MapCellArmyDialog OpenMapCellDialog(MapCell cell, List<Army> armies, CityBase ownCity, int layer)
    {
        return CreateDialog<MapCellArmyDialog>(GameViewHelper.GetRootObject(), "ArmyAssemblyDialog", cell, armies, ownCity, layer);
    }

    private static int CompareByTravelSeconds(Mineria.GUI.UIControl left, Mineria.GUI.UIControl right)
    {
        // Math.Sign of the difference gives ascending travel time; the casts hold because only
        // MarchTargetControl instances are added to the list before sorting.
        return Math.Sign(((MarchTargetControl)left).GetTravelSeconds() - ((MarchTargetControl)right).GetTravelSeconds());
    }
}
