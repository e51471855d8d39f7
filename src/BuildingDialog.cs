/*
 * Shows a building's detail dialog: a column of controls, each shown or hidden by its own
 * IsAvailable check and then laid out, plus an optional secondary "more options" dialog. The
 * static Open methods call CreateDialog with the root object, prefab name, city, building,
 * deferred flag and layer. _InitializeDialog stores city and building, subscribes to the building,
 * builds the controls and, when deferred, queues RefreshDialogForState through UpdateManager to
 * choose the secondary dialog. When HP or IsOnUpgrade changes, the dialog closes itself and
 * reopens on the same layer if the building still stands and is still selected. Destruction closes
 * the secondary dialog, unsubscribes and releases every control.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// 建筑详情
/// </summary>
public sealed class BuildingDialog : ControlRowDialog
{
    /// <summary>
    /// 控件列表
    /// </summary>
    private ClickableControl[] controls;

    /// <summary>
    /// 建筑
    /// </summary>
    private Building building;

    /// <summary>
    /// 玩家
    /// </summary>
    private CityBase city;

    /// <summary>
    /// 按钮弹窗
    /// </summary>
    private Mineria.GUI.UIDialog optionsDialog;

    public Building GetBuilding()
    {
        return building;
    }

    public CityBase GetSession()
    {
        return city;
    }

    public Mineria.GUI.UIDialog GetDialog()
    {
        return optionsDialog;
    }

    /// <summary>
    /// 显示“更多选项”
    /// </summary>
    public void ShowDialog(Mineria.GUI.UIDialog dialog)
    {
        // The previous secondary dialog is closed before being replaced, so at most one is held;
        // passing null just closes it.
        if (optionsDialog != null)
        {
            optionsDialog.CloseDialog();
            optionsDialog = null;
        }
        optionsDialog = dialog;

        // A dialog handed in after this one was disposed is closed at once rather than kept.
        if (_isDisposed && optionsDialog != null)
        {
            optionsDialog.CloseDialog();
            optionsDialog = null;
        }

        if (optionsDialog != null)
        {
            var bounds = NGUIMath.CalculateRelativeWidgetBounds(GameViewHelper.GetRootObject().transform, optionsDialog.DialogObject.transform);
            var screenSize = AppEnvironment.GetManualScreenSize();
            // Keeps the secondary dialog's top at least 70 units below the screen's top edge: with
            // screen height 1280 the limit is 570, so a top at 600 moves the dialog down by 30,
            // and the MoreOptions child is tweened to y -120 over 0.2 seconds.
            if (bounds.max.y > screenSize.y / 2 - 70)
            {
                optionsDialog.DialogObject.transform.localPosition -= Vector3.up * (bounds.max.y - screenSize.y / 2 + 70);
                TweenPosition.Begin(DialogObject.GetChild("MoreOptions"), 0.2f, new Vector3(0, -120, 0));
            }
        }
    }

    public void RefreshDialogForState()
    {
        // The check matters when this runs deferred after the dialog has already closed.
        if (!IsDisposed)
        {
            // Types 7 and 17 show the training dialog only while the building is working and the
            // city is in state CityState.Normal; every other case falls back to DialogFactory.CreateFor.
            switch (building.BuildingType)
            {
                case 7:
                    // The cast gives both branches of the conditional operator the common UIDialog
                    // type.
                    ShowDialog(building.IsWorking && city.state == CityBase.CityState.Normal ? (Mineria.GUI.UIDialog)TroopTrainingDialog2.Create(city, building) : DialogFactory.CreateFor(building, _lightDismissLayer));
                    break;

                case 17:
                    ShowDialog(building.IsWorking && city.state == CityBase.CityState.Normal ? (Mineria.GUI.UIDialog)TroopTrainingDialog2.Create(city, building) : DialogFactory.CreateFor(building, _lightDismissLayer));
                    break;

                default:
                    ShowDialog(DialogFactory.CreateFor(building, _lightDismissLayer));
                    break;
            }
        }
    }

    /// <summary>
    /// 刷新建筑信息
    /// </summary>
    public void Reset()
    {
        RefreshControls();
    }

    /// <summary>
    /// Uses a light-dismiss background with no animation; the layer is kept so that a reopen uses
    /// the same one.
    /// </summary>
    protected void _InitializeDialog(CityBase cityBase, Building selectedBuilding, bool deferred, int layer)
    {
        _animation = AnimationType.None;
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;
        _lightDismissLayer = layer;

        city = cityBase;
        building = selectedBuilding;
        // The subscription is removed in _DestroyDialog; otherwise the building would keep calling
        // back into a closed dialog.
        building.PropertyChanged += OnBuildingPropertyChanged;

        var container = GetScrollViewObject(); // 容器
        // This array order is the order handed to LayoutControls; RefreshControls hides
        // unavailable entries instead of removing them.
        controls = new ClickableControl[]
        {
            new BuildingHeaderControl(container, this),
            new TechnologyResearchButton(container, this),
            new TroopSummaryControl(container, this),
            new ArmyCountPanel(container, this),
            new BarrackBoostPanel(container, this),
            new BarrackBoostPanel2(container, this),
            new UpgradeButton(container, this),
            new DefenseRepairButton(container, this),
            new DefenseBadge(container, this),
            new BuildingUpgradeControl(container, this),
            new UpgradeTimerLabel(container, this),
            new GuildHelpPanel(container, this),
            new FreeUpgradeCondition(container, this),
            new BuildingTimerControl(container, this),
            new TrainingCancelButton(container, this),
            new BuildingIconControl(container, this),
            new UpgradeAction(container, this)
        };

        RefreshControls();

        // When deferred, the secondary dialog is chosen on a later update rather than during
        // construction.
        if (deferred)
        {
            Mineria.Utils.UpdateManager.BeginInvoke(RefreshDeferred);
        }
    }

    /// <summary>
    /// 所选建筑发生变更
    /// </summary>
    private void OnBuildingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        var names = new Mineria.Data.PropertyNameCollection(e);
        if (names.Contains("HP", "IsOnUpgrade"))
        {
            // The layer is read before CloseDialog, because the reopened dialog must use the same
            // layer.
            var layer = LightDismissLayer;
            CloseDialog();
            if (!building.IsDestroyed && city.SelectedBuilding == building)
            {
                // The reopen passes deferred true, so the secondary dialog is chosen again for the
                // new state.
                OpenBuildingDialogOnLayer(city, building, true, layer);
            }
        }
    }

    protected override void _DestroyDialog()
    {
        // Passing null closes any open secondary dialog.
        ShowDialog(null);

        if (building != null)
        {
            building.PropertyChanged -= OnBuildingPropertyChanged;
        }

        for (int i = 0; i < controls.Length; i++)
        {
            // DestroyAndClear takes the array slot by reference.
            ResourceHelper.DestroyAndClear(ref controls[i]);
        }

        base._DestroyDialog();
    }

    private void RefreshControls()
    {
        for (int i = 0; i < controls.Length; i++)
        {
            controls[i].UIObject.SetActive(controls[i].IsAvailable());
        }
        LayoutControls(controls, 240, 120, 240, 240, -20, 360);
    }

    /// <summary>
    /// Defaults to a deferred refresh on layer 0.
    /// </summary>
    public static BuildingDialog OpenBuildingDialog(CityBase cityBase, Building selectedBuilding)
    {
        return OpenBuildingDialogDeferred(cityBase, selectedBuilding, true);
    }

    public static BuildingDialog OpenBuildingDialogDeferred(CityBase cityBase, Building selectedBuilding, bool deferred)
    {
        return OpenBuildingDialogOnLayer(cityBase, selectedBuilding, deferred, 0);
    }

    public static BuildingDialog OpenBuildingDialogOnLayer(CityBase cityBase, Building selectedBuilding, bool deferred, int layer)
    {
        return CreateDialog<BuildingDialog>(GameViewHelper.GetRootObject(), "BuildingInfoDialog", cityBase, selectedBuilding, deferred, layer);
    }

    /// <summary>
    /// Callback queued through UpdateManager.BeginInvoke in _InitializeDialog.
    /// </summary>
    private void RefreshDeferred()
    {
        RefreshDialogForState();
    }
}
