/*
 * Builds and runs a small popup of quick-action buttons anchored to an army on the map. Open
 * creates the dialog, and _InitializeDialog picks a button set based on whether the army is
 * marching and whether the current player owns it, then lays the buttons out under the anchor.
 * Clicks go through CreateQuickButton's listener into OnButtonClicked, which either focuses the
 * map on the army or starts the return-home request. OnReturnResponse finishes that request by
 * updating continent and report state and closing the popup.
 */
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using SH.Model;
using SH.Scene;

/// <summary>
/// Popup that offers actions for one army; each button captures the army and its action kind when
/// it is created, so clicks don't depend on other dialog state.
/// </summary>
public sealed class ArmyActionDialog : AnchoredPopupDialog
{
    public enum ArmyActionKind
    {
        Attack,
        Scout,
        Locate,
        Recall,
        SpeedUp,
        Details,
        ReturnHome
    }

    /// <summary>
    /// Maps an action kind to a prefab, adds that prefab as a child of parent and wires its click
    /// to OnButtonClicked; a GameObject is made only when the prefab name is non-empty, otherwise
    /// null is returned.
    /// </summary>
    private GameObject CreateQuickButton(GameObject parent, Army army, ArmyActionKind type)
    {
        string prefabName = null;
        switch (type)
        {
            case ArmyActionKind.Attack: prefabName = "";  break;
            case ArmyActionKind.Scout: prefabName = "";  break;
            case ArmyActionKind.Locate: prefabName = "";  break;
            case ArmyActionKind.Recall: prefabName = "";  break;
            case ArmyActionKind.SpeedUp: prefabName = "";  break;
            case ArmyActionKind.Details: prefabName = "";  break;
            case ArmyActionKind.ReturnHome: prefabName = "";  break;
        }
        
        GameObject go = null;
        
        if (!string.IsNullOrEmpty(prefabName))
        {
            go = ResourceHelper.AddResourceChild(prefabName, parent);
            // The lambda captures army and type, so each button keeps its own action after the
            // loop of creation calls finishes.
            go.GetEventListener().onClick = (g) =>
            {
                OnButtonClicked(army, type);
            };
        }
        
        return go;
    }
    
    private void OnButtonClicked(Army army, ArmyActionKind type)
    {
        switch (type)
        {
            // Centres the map on the army's current point, using that point's map service and its
            // coordinates converted through PointF to Vector2.
            case ArmyActionKind.Locate:
                MapPoint point = army.CurrentMapPoint;
                MainScene.FocusTileAt(point.mapService, (Vector2)(PointF)point);
                break;
            case ArmyActionKind.ReturnHome:
                ReturnToMainCity(army);
                break;
        }
    }

    /// <summary>
    /// Sends the return request only when ContinentManager reports that the army's cell is not
    /// under attack; otherwise it shows an error code and sends nothing.
    /// </summary>
    private void ReturnToMainCity(Army army)
    {
        if (!ContinentManager.Instance.IsArmyCellUnderAttack(army))
        {
            // The request is built from the player's main city (its continent id and its PosX and
            // PosY cast to int) plus the army's ID.
            ServerRequest<TroopTransferRequest, ArmyBattleResponse> request = new GetMapCellGiftProtocol().WithRequest(new TroopTransferRequest
            {
                Message = Player.Current.MainCity.Continent.Id,
                SourceCityId = (int)Player.Current.MainCity.PosX,
                TargetCityId = (int)Player.Current.MainCity.PosY,
                TargetName = army.ArmyID
            });
            // Chains OnReturnResponse onto any existing deferred handler with delegate +, so
            // handlers that are already set still run.
            request.SetDeferredHandler(request.GetDeferredHandler() + new ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback(OnReturnResponse));
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_SOURCE_UNDER_ATTACK);
        }
    }

    /// <summary>
    /// Light-dismiss background with no full-screen effect. Own marching armies get Recall,
    /// SpeedUp, Locate and Details; own stationed armies get Locate, Details and ReturnHome; armies
    /// owned by others get Attack, Scout and Locate whether marching or not.
    /// </summary>
    protected void _InitializeDialog(Rect anchor, Army army)
    {
        _backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        
        UIWidget[] buttons;
        if (army.IsMarching)
        {
            if (army.IsOwnedBy(Player.Current))
            {
                buttons = new UIWidget[4];
                buttons[0] = CreateQuickButton(DialogObject, army, ArmyActionKind.Recall).GetComponent<UIWidget>();
                buttons[1] = CreateQuickButton(DialogObject, army, ArmyActionKind.SpeedUp).GetComponent<UIWidget>();
                buttons[2] = CreateQuickButton(DialogObject, army, ArmyActionKind.Locate).GetComponent<UIWidget>();
                buttons[3] = CreateQuickButton(DialogObject, army, ArmyActionKind.Details).GetComponent<UIWidget>();
            }
            else
            {
                buttons = new UIWidget[3];
                buttons[0] = CreateQuickButton(DialogObject, army, ArmyActionKind.Attack).GetComponent<UIWidget>();
                buttons[1] = CreateQuickButton(DialogObject, army, ArmyActionKind.Scout).GetComponent<UIWidget>();
                buttons[2] = CreateQuickButton(DialogObject, army, ArmyActionKind.Locate).GetComponent<UIWidget>();
            }
        }
        else if (army.IsOwnedBy(Player.Current))
        {
            buttons = new UIWidget[3];
            buttons[0] = CreateQuickButton(DialogObject, army, ArmyActionKind.Locate).GetComponent<UIWidget>();
            buttons[1] = CreateQuickButton(DialogObject, army, ArmyActionKind.Details).GetComponent<UIWidget>();
            buttons[2] = CreateQuickButton(DialogObject, army, ArmyActionKind.ReturnHome).GetComponent<UIWidget>();
        }
        else
        {
            buttons = new UIWidget[3];
            buttons[0] = CreateQuickButton(DialogObject, army, ArmyActionKind.Attack).GetComponent<UIWidget>();
            buttons[1] = CreateQuickButton(DialogObject, army, ArmyActionKind.Scout).GetComponent<UIWidget>();
            buttons[2] = CreateQuickButton(DialogObject, army, ArmyActionKind.Locate).GetComponent<UIWidget>();
        }
        
        SetMessage(Localization.Get(StringTable.Get(-474649053)));
        // The arrow sits on the top side of the popup.
        LayoutPopup(anchor, buttons, 16f, 12f, 20f, 6f, AnchoredPopupDialog.ArrowSide.Top);
    }

    /// <summary>
    /// Creates the dialog under the game view's root object and passes anchor and army on to dialog
    /// creation.
    /// </summary>
    public static ArmyActionDialog Open(Rect anchor, Army army)
    {
        return UIDialog.CreateDialog<ArmyActionDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474624522), anchor, army);
    }

    /// <summary>
    /// Only a response with a null Error is acted on. It shows a confirmation message, pushes the
    /// returned army data into ContinentManager and the player's report, then closes the popup; on
    /// error the popup stays open.
    /// </summary>
    private void OnReturnResponse(ArmyBattleResponse response, ManagedSocket socket)
    {
        if (response.Error == null)
        {
            MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474629357)));
            ContinentManager.Instance.UpdateArmy(response.ArmyData);
            Player.Current.Report.AddArmy(response.ArmyData);
            CloseDialog();
        }
    }
}
