/*
 * Shows an anchored popup for a map cell with a single claim button, picking the button variant by
 * whether the player holds item 45 and showing that item's gem price when none are held. Pressing
 * the button checks gems in the priced case, then draws route markers from the main city to the
 * cell and sends a request built from the cell's continent id and X/Y coordinates. The response
 * hides the markers and, on success, navigates the spy scene to the cell. DialogContext carries
 * the laid-out bounds from initialization to a deferred step that opens an item hint beside the
 * popup, and _DestroyDialog closes that hint.
 */
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using SH.Scene;
using UnityEngine;

using Object = UnityEngine.Object;
using amc = StringTable;

public sealed partial class CellOccupyDialog : AnchoredPopupDialog
{
    /// <summary>
    /// Held count of item 45, read once at initialization; zero selects the priced button and the
    /// gem check in OnBtnClaim.
    /// </summary>
    private int _itemCount;
    private SH.Model.MapCell _cell;
    private HintDialog _hintDialog;

    protected void _InitializeDialog(Rect rect, SH.Model.MapCell cell)
    {
        DialogContext context = new DialogContext();
        context.owner = this;

        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;
        _animation = AnimationType.Expand;

        _cell = cell;

        // A snapshot only: OnBtnClaim reuses this value, so items gained or spent while the popup
        // is open are not seen.
        _itemCount = Player.Current.CountItems(45);

        UIWidget[] widgets = AnchoredPopupDialog.CreateButtons(
            DialogObject, 
            new ButtonSpec[] { new ButtonSpec() { ObjectPath = (_itemCount == 0) ? amc.igx(-474657840) : amc.igx(-474657865), OnPressed = new System.Action(context.OnClaimPressed) } }
        );

        // Only the priced variant has the price label, so it is filled only when the count is
        // zero.
        if (_itemCount == 0)
        {
            MineriaExtensions.GetChild<UILabel>(widgets[0], amc.igx(-474631756)).text = ItemCatalog.Current.FindItem(45).Price.ToString(amc.igx(-474631807));
        }

        SetMessage(Localization.Get(amc.igx(-474666567)));
        // The bounds are kept on the context because ShowItemHint runs later and places the hint
        // against them.
        context.bounds = LayoutPopup(rect, widgets, 18, 12, 20, 6, ArrowSide.Top);

        // Deferred, so the hint opens after layout. The dialog may be gone by then, which is why
        // ShowItemHint checks IsDisposed.
        UpdateManager.BeginInvoke(new System.Action(context.ShowItemHint));
    }

    private void OnBtnClaim() {
        // Gems are checked only when no item is held; with at least one item the claim proceeds
        // whatever the gem balance.
        if (_itemCount == 0 && Player.Current.Gem < ItemCatalog.Current.FindItem(45).Price){
            MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
        } else {
            TroopDeployDialog.ShowRouteMarkers(Player.Current.MainCity.MapLocation, _cell.CenterMapLocation);
            new LordInfoHandler().WithRequest(new LordInfoRequest(){
                PlayerName = _cell.Continent.Id,
                Season = _cell.X,
                Count = _cell.Y
            }).SetDeferredHandler(new ServerRequest<LordInfoRequest, ResultResponse>.ResponseCallback(OnLordInfoResponse));

            // Clears light-dismiss dialogs, the mode this popup set for itself in
            // _InitializeDialog, once the request is on its way.
            Mineria.GUI.UIDialog.ClearLightDismissDialogs();
        }
    }

    protected override void _DestroyDialog() {
        // The hint is a separate dialog, so it is closed here and the reference dropped before
        // base cleanup.
        if (_hintDialog != null) {
            _hintDialog.CloseDialog();
            _hintDialog = null;
        }

        base._DestroyDialog();
    }

    public static CellOccupyDialog Open(Rect rect, SH.Model.MapCell cell)
    {
        return UIDialog.CreateDialog<CellOccupyDialog>(GameViewHelper.GetRootObject(), amc.igx(-474624522), (object)rect, (object)cell);
    }

    private void OnLordInfoResponse(ResultResponse response, ManagedSocket socket)
    {
        // Markers are hidden for every response, successful or not, pairing with ShowRouteMarkers
        // in OnBtnClaim.
        TroopDeployDialog.HideRouteMarkers(Player.Current.MainCity.MapLocation, _cell.CenterMapLocation);
        if (BaseResponse.SUCCESS(response))
        {
            SpyScene.NavigateToCell(_cell, response);
        }
    }

    private sealed partial class DialogContext
    {
        internal Rect bounds;
        internal CellOccupyDialog owner;

        internal void OnClaimPressed()
        {
            owner.OnBtnClaim();
        }

        /// <summary>
        /// Shows the claim item's info beside the laid-out popup.
        /// </summary>
        internal void ShowItemHint()
        {
            // Skips the hint if the owning dialog was disposed before this deferred call ran.
            if (!owner.IsDisposed)
            {
                owner._hintDialog = ItemInfoDialog.ShowItemInfo(bounds, Player.Current.FindOrCreateItem(45), owner._lightDismissLayer);
            }
        }
    }
}
