/*
 * Anchored popup for a map cell record that offers two buttons: one moves the camera to the
 * record's cell and one recalls the expedition army there. Open creates the dialog under the game
 * view root and hands the rect and the record to _InitializeDialog. That method stores the record
 * for both callbacks and lays the buttons out in a popup anchored to the rect, with its arrow on
 * top.
 */
using System.Collections.Generic;
using Mineria.GUI;
using SH.Model;
using SH.Scene;
using UnityEngine;

public sealed class ConfirmRelocateDialog : AnchoredPopupDialog
{
    #region Fields

    private MapCellRecord mGoToCellInformation;

    #endregion

    #region Methods

    #region Open / Close Methods

    private void _JumpToExpeditionArmyCellCallback()
    {
        // Focuses the main scene on the centre of the record's placeholder cell, on that cell's
        // continent.
        MapCell cell = this.mGoToCellInformation.MapCellPlaceHolder;
        MainScene.FocusTileAt(cell.Continent, cell.Center);
    }

    private void _RecallExpeditionArmyCallback()
    {
        // The recall needs permission value 8192; without it only a notice is shown.
        if (Player.Current.HasGuildPermission(8192))
        {
            long baseReward = GameSettings2.Current.BaseReward;
            MessageDialog.CreateMessageWithLabel(Localization.Get("ARMY_EXPEDITION_CHOOSE_DESTINATION_RECALL_ARMY_TITLE"),
                Localization.Get("ARMY_EXPEDITION_RECALL_QUESTION"), "BUTTON_RECALL", baseReward).
                AddDismissListener(() =>
                {
                    // Runs only once the message dialog is dismissed, and passes the same base
                    // reward that the message showed.
                    mGoToCellInformation._SetRecallArmyExpeditionAction(baseReward);
                });
        }
        else
        {
            MessageDialog2.ShowNotice(Localization.Get("ARMY_EXPEDITION_CHOOSE_DESTINATION_RECALL_NO_PERMISSION"));
        }

        // Both branches reach this line, so the popup closes as soon as the message or notice
        // appears, while the recall waits in the dismiss listener.
        this.CloseDialog();
    }

    #endregion

    #region Initialization / Destruction Methods

    protected void _InitializeDialog(UnityEngine.Rect r, MapCellRecord go)
    {
        _backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;

        this.mGoToCellInformation = go;

        this.SetMessage(Localization.Get("ARMY_EXPEDITION_CHOOSE_DESTINATION_TITLE"));

        List<AnchoredPopupDialog.ButtonSpec> buttons = new List<AnchoredPopupDialog.ButtonSpec>();
        buttons.AddRange(new AnchoredPopupDialog.ButtonSpec[] {
            new AnchoredPopupDialog.ButtonSpec { ObjectPath = "BUTTON_JUMP_TO", OnPressed = this._JumpToExpeditionArmyCellCallback },
            new AnchoredPopupDialog.ButtonSpec { ObjectPath = "BUTTON_RECALL", OnPressed = this._RecallExpeditionArmyCallback }
        });


        this.LayoutPopup(r, AnchoredPopupDialog.CreateButtons(DialogObject, buttons.ToArray()), 16, 12, 20, 6, AnchoredPopupDialog.ArrowSide.Top);
    }

    public static ConfirmRelocateDialog Open(Rect r, MapCellRecord go)
    {
        return UIDialog.CreateDialog<ConfirmRelocateDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474624522), r, go);
    }


    #endregion

    #endregion
}
