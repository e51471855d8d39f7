/*
 * Shows a lord's portrait, name and a colored level label with three buttons. FavOffBtn runs a
 * shared static return handler. FavOnBtn raises the confirm event, and MuteButton raises the
 * cancel event. Callers subscribe through the Add and Remove listener methods, and both events are
 * disposed when the dialog is destroyed. SetPanelOpen shows or hides FavOnBtn and moves FavOffBtn
 * to match. IsPanelOpen and IsDetailsVisible read back the active state of FavOnBtn and
 * MuteButton. CreateLordDialog opens the "LordInspectorDialog" prefab with the lord and level.
 */
using System;
using Mineria.Data;
using Mineria.GUI;
using SH;
using SH.GUI;
using SH.Model;
using SH.Scene;
using UnityEngine;

public sealed class LordInfoDialog2 : UIDialog
{
    /// <summary>
    /// Created once and reused by every instance, since OnReturnClicked is static and needs no
    /// dialog state.
    /// </summary>
    private static UIEventListener.VoidDelegate returnClickHandler;

    private DisposableEvent confirmEvent = new DisposableEvent();

    private DisposableEvent cancelEvent = new DisposableEvent();

    public void AddConfirmListener(Action act)
    {
        this.confirmEvent.Register(act);
    }

    public void RemoveConfirmListener(Action act)
    {
        this.confirmEvent.Unregister(act);
    }

    public void AddCancelListener(Action act)
    {
        this.cancelEvent.Register(act);
    }

    public void RemoveCancelListener(Action act)
    {
        this.cancelEvent.Unregister(act);
    }

    /// <summary>
    /// Panel state is read straight from whether FavOnBtn is active, so it stays in step with
    /// SetPanelOpen.
    /// </summary>
    public bool IsPanelOpen()
    {
        return this.DialogObject.GetChild("FavOnBtn").activeSelf;
    }

    public void SetPanelOpen(bool fav)
    {
        GameObject child = this.DialogObject.GetChild("FavOnBtn");
        GameObject child2 = this.DialogObject.GetChild("FavOffBtn");
        // The position is taken from FavOnBtn, so FavOffBtn also receives FavOnBtn's y and z when
        // it is moved.
        Vector3 localPosition = child.transform.localPosition;
        child.SetActive(fav);
        // Open places the two buttons side by side at x = -170 and x = 170. Closed hides FavOnBtn
        // and centers FavOffBtn at x = 0.
        if (fav)
        {
            localPosition.x = -170f;
            child.transform.localPosition = localPosition;
            localPosition.x = 170f;
            child2.transform.localPosition = localPosition;
        }
        else
        {
            localPosition.x = 0f;
            child2.transform.localPosition = localPosition;
        }
    }

    public bool IsDetailsVisible()
    {
        return this.DialogObject.GetChild("MuteButton").activeSelf;
    }

    public void SetDetailsVisible(bool mute)
    {
        this.DialogObject.GetChild("MuteButton").SetActive(mute);
    }

    protected override bool _OnBackButtonPressed()
    {
        return false;
    }

    private void _InitializeDialog(LordInfo lord, int lordLevel)
    {
        this._backgroundMode = UIDialog.BackgroundMode.Touchable;
        // Before filling the dialog, light-dismiss dialogs are cleared and any dialog of type
        // IPersistentNotificationDialog is closed.
        UIDialog.ClearLightDismissDialogs();
        UIDialog.CloseDialogOfType(typeof(IPersistentNotificationDialog));
        this.DialogObject.GetChild<UIPrefabLoader>("LordPrefab").Prefab = lord.PortraitPrefab;
        this.DialogObject.GetChild<UILabel>("LordName").text = lord.Name;
        UILabel uilabel = this.DialogObject.GetChild<UILabel>(new object[]
        {
            "LordLevel",
            "LevelLabel"
        });
        // The level number picks both the text and the color from BattleReport helpers.
        uilabel.text = BattleReport.GetBattleTypeName(lordLevel);
        uilabel.color = BattleReport.GetResultColor(lordLevel);
        UIEventListener eventListener = this.DialogObject.GetEventListener("FavOffBtn");
        if (LordInfoDialog2.returnClickHandler == null)
        {
            LordInfoDialog2.returnClickHandler = new UIEventListener.VoidDelegate(LordInfoDialog2.OnReturnClicked);
        }
        eventListener.onClick = LordInfoDialog2.returnClickHandler;
        this.DialogObject.GetEventListener("FavOnBtn").onClick = new UIEventListener.VoidDelegate(this.OnConfirmClicked);
        this.DialogObject.GetEventListener("MuteButton").onClick = new UIEventListener.VoidDelegate(this.OnCancelClicked);
    }

    protected override void _DestroyDialog()
    {
        // The events are disposed before the base teardown, so listeners are released together
        // with the dialog.
        this.confirmEvent.Dispose();
        this.cancelEvent.Dispose();
        base._DestroyDialog();
    }

    public static LordInfoDialog2 CreateLordDialog(LordInfo lord, int lordLevel)
    {
        return UIDialog.CreateDialog<LordInfoDialog2>(GameViewHelper.GetRootObject(), "LordInspectorDialog", new object[]
        {
            lord,
            lordLevel
        });
    }

    private static void OnReturnClicked(GameObject btn)
    {
        // During a battle that has started, the battle message is shown; in any other scene the
        // startup action runs.
        if (SceneManager.CurrentScene is BattleScene && BattleSceneEntry.battleStarted)
        {
            BattleSceneEntry.ShowBattleMessage();
        }
        else
        {
            GameViewHelper.RunStartupAction();
        }
    }

    private void OnConfirmClicked(GameObject btn)
    {
        this.confirmEvent.Invoke();
    }

    private void OnCancelClicked(GameObject btn)
    {
        this.cancelEvent.Invoke();
    }
}
