/*
 * Map-cell action that sends the selected army back to the player's main city. _CanActivate gates
 * the action on ownership, army kind and marching state. _OnActivate then offers either a one-item
 * options dialog, for a marching army, or a confirm dialog showing the travel time. Both paths end
 * in StartRecall, which checks the cost of any chosen item, raises the army's loading mark and
 * sends the request. The response clears the mark and consumes the item on success.
 */
using UnityEngine;
using SH.Model;
using Mineria.GUI;

/// <summary>
/// Map action for recalling an army.
/// </summary>
public sealed partial class ArmyMoveDialog : MapCellControl
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="host">Host.</param>
    /// <param name="dialog">Dialog.</param>
    public ArmyMoveDialog(GameObject host, SH.GUI.Dialog.MapActionDialog dialog) : base("MapActionDialogRecallTask", host, dialog) { }

    /// <summary>
    /// Determine whether this action is allowed.
    /// </summary>
    /// <returns><c>true</c>, if the action is allowed, <c>false</c> otherwise.</returns>
    protected override bool _CanActivate()
    {
        // The && chain short-circuits, so the null checks on the cell and army guard every later
        // member access, and a world-map continent always refuses the action.
        bool result = GetSelectedCell() != null && GetSelectedCell().Army != null && GetSelectedCell().Army.IsOwnedBy(Player.Current) && !GetSelectedCell().Army.IsSpy && !GetSelectedCell().Army.IsRetreat(Player.Current) && !GetSelectedCell().Continent.IsWorldMap;
        if (result && GetSelectedCell().Army.IsMarching)
        {
            // A marching army passes only in State 1, 2 or 4; any other State turns an otherwise
            // valid result false.
            result = GetSelectedCell().Army.State == 2 || GetSelectedCell().Army.State == 1 || GetSelectedCell().Army.State == 4;
        }
        return result;
    }

    /// <summary>
    /// Action handle.
    /// </summary>
    protected override void _OnActivate()
    {
        // An attacked cell shows an error and nothing more; a cell with no army does nothing.
        if (!GetSelectedCell().IsUnderAttack)
        {
            if (GetSelectedCell().Army != null)
            {
                if (GetSelectedCell().Army.IsMarching)
                {
                    ArmyItemSelectionContext lContext = new ArmyItemSelectionContext();
                    lContext.owner = this;
                    // The single option is the item returned by FindOrCreateItem(48), labelled
                    // through the context's FormatItemName rather than by its own name.
                    ItemReward[] lItems = new ItemReward[] { new ItemReward { Item = Player.Current.FindOrCreateItem(48), Drop = new ItemNameFormatter(lContext.FormatItemName) } };
                    lContext.dialog = OptionsDialog.ShowDialog(OptionsDialog.DialogMode.Normal, lItems, this.dialog.LightDismissLayer, default(Rect));
                    lContext.dialog.AddItemListener(new ValueCallback<Item>(lContext.OnItemSelected));
                    // Stored on the host dialog as its secondary dialog; selecting the option
                    // closes it before the recall starts.
                    this.dialog.SecondaryDialog = lContext.dialog;
                }
                else
                {
                    // Travel time from the army's displayed map point to the main city, inserted
                    // into the confirm text.
                    var param = Player.Current.GetTravelTime(GetSelectedCell().Army.CurrentDisplayMapPoint, Player.Current.MainCity.MapPoint, false);
                    string timeSpan = TextHelper.FormatDuration(param);

                    ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.igx(-474630924)), string.Format(Localization.Get("MapGemRecallOnTheWay"), timeSpan)).AddSelectionHandler(new ConfirmDialog2.DialogCallback(OnRecallConfirmed));
                }
            }
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_SOURCE_UNDER_ATTACK);
        }
    }

    void StartRecall(SH.Model.Item type)
    {
        GemPurchaseContext lContext = new GemPurchaseContext();
        lContext.item = type;
        lContext.owner = this;

        // The confirm path passes a null item, which skips this check, so that recall goes ahead
        // without any cost.
        if (lContext.item != null && !Player.Current.CanAfford(lContext.item.Type, 1))
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
        }
        else
        {
            // The loading indicator is set before the request is sent, and the response callback
            // is attached only to the deferred handler.
            GetSelectedCell().Army.ShowLoadingProgress = true;
            var request = new GetMapCellGiftProtocol().WithRequest(new TroopTransferRequest
            {
                Message = Player.Current.MainCity.Continent.Id,
                SourceCityId = (int)Player.Current.MainCity.PosX, TargetCityId = (int)Player.Current.MainCity.PosY, TargetName = GetSelectedCell().Army.ArmyID
            });
            // Delegate + keeps any handler already attached and appends OnResponse after it.
            request.SetDeferredHandler(request.GetDeferredHandler() + new ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback(lContext.OnResponse));
        }
    }

    void OnRecallConfirmed(int type)
    {
        // Only button index 0 starts the recall; any other index leaves the army as it is.
        if (type == 0) { StartRecall((Item)null); }
    }

    private sealed partial class ArmyItemSelectionContext
    {
        internal OptionsDialog dialog;
        internal ArmyMoveDialog owner;

        /// <summary>
        /// Shows how long the army takes back to the main city.
        /// </summary>
        internal string FormatItemName(Item item)
        {
            return TextHelper.FormatDuration(Player.Current.GetTravelTime(owner.GetSelectedCell().Army.CurrentDisplayMapPoint, Player.Current.MainCity.MapPoint, false));
        }

        internal void OnItemSelected(Item item)
        {
            dialog.CloseDialog();
            owner.StartRecall(item);
        }
    }

    private sealed partial class GemPurchaseContext
    {
        internal Item item;
        internal ArmyMoveDialog owner;

        /// <summary>
        /// Clears the army's loading mark; a recall that went through uses up its item.
        /// </summary>
        internal void OnResponse(ArmyBattleResponse response, ManagedSocket socket)
        {
            // The selection is read again when the response arrives; if no cell or army is
            // selected then, the mark is left as it is.
            if (owner.GetSelectedCell() != null && owner.GetSelectedCell().Army != null)
            {
                owner.GetSelectedCell().Army.ShowLoadingProgress = false;
            }
            // The item is consumed only when the response reports success and an item was chosen,
            // so a failed request or the confirm path costs nothing.
            if (Mineria.Network.BaseResponse.SUCCESS(response) && item != null)
            {
                Player.Current.BuyAndConsume(item.Type, 1);
            }
        }
    }
}
