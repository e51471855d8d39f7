/*
 * A light-dismiss popup anchored to a map bookmark, with three buttons: jump to the bookmark's
 * tile, show its details, or delete it. Each button closes the popup before acting. Layout happens
 * during initialization. The companion tile card is created one update later through LayoutState,
 * and _DestroyDialog closes that card together with the popup. Deleting sends a server request,
 * and only a successful reply removes the bookmark from the player's marks.
 */
using System;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using UnityEngine;

public sealed partial class ItemActionDialog3 : AnchoredPopupDialog
{
    private MapBookmark _bookmark;
    private OverlayDialog _secondaryDialog;

    private void GoToBookmark()
    {
        CloseDialog();
        // The continent is resolved from the bookmark's code, and the tile is given as a position
        // vector built from its X and Y.
        SH.Scene.MainScene.ToggleTileAt(WorldMap.Current.FindContinent(_bookmark.ContinentCode), new Vector2(_bookmark.PosX, _bookmark.PosY));
    }

    private void ShowBookmarkDetails()
    {
        CloseDialog();
        ArmyDetailsDialog.ShowDetails(_bookmark);
    }

    private void DeleteBookmark()
    {
        CloseDialog();
        // The popup is already closed when the reply arrives, but OnDeleteResponse still reads
        // _bookmark from this instance.
        new ItemTable().WithRequest(new ContinentRequest { Payload = _bookmark }).SetDeferredHandler(new ServerRequest<ContinentRequest, GuildResponse>.ResponseCallback(OnDeleteResponse));
    }

    protected void _InitializeDialog(Rect anchor, MapBookmark bookmark)
    {
        var state = new LayoutState();
        state.Owner = this;
        _backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        _animation = UIDialog.AnimationType.Expand;
        _bookmark = bookmark;
        // The order of the specs decides which button runs which action.
        UIWidget[] buttons = AnchoredPopupDialog.CreateButtons(DialogObject, new ButtonSpec[]
        {
            new ButtonSpec { ObjectPath = StringTable.Get(-474642906), OnPressed = GoToBookmark },
            new ButtonSpec { ObjectPath = StringTable.Get(-474665253), OnPressed = ShowBookmarkDetails },
            new ButtonSpec { ObjectPath = StringTable.Get(-474656239), OnPressed = DeleteBookmark }
        });
        SetMessage(Localization.Get(StringTable.Get(-474665288)));
        // The four numbers are spacing passed to LayoutPopup, with the arrow on the bottom side.
        // The resulting bounds are kept so the tile card can be placed beside the popup.
        state.Bounds = LayoutPopup(anchor, buttons, 16f, 12f, 20f, 6f, ArrowSide.Bottom);
        // The card is created on a later update rather than now. ApplyLayout therefore checks
        // whether the popup was disposed in the meantime.
        UpdateManager.BeginInvoke(new Action(state.ApplyLayout));
    }

    protected override void _DestroyDialog()
    {
        // Closes the tile card first, so it does not outlive the popup, and clears the field so it
        // is never closed twice.
        if (_secondaryDialog != null)
        {
            _secondaryDialog.CloseDialog();
            _secondaryDialog = null;
        }
        base._DestroyDialog();
    }

    public static ItemActionDialog3 Show(Rect anchor, MapBookmark bookmark)
    {
        return UIDialog.CreateDialog<ItemActionDialog3>(GameViewHelper.GetRootObject(), StringTable.Get(-474624522), anchor, bookmark);
    }

    private void OnDeleteResponse(GuildResponse response, ManagedSocket socket)
    {
        if (BaseResponse.SUCCESS(response))
        {
            // The bookmark is removed from the local list before Refresh, so listeners see the
            // updated marks.
            Player.Current.Marks.marks.Remove(_bookmark);
            Player.Current.Marks.Refresh();
            MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474665330)));
        }
    }

    private sealed partial class LayoutState
    {
        internal Rect Bounds;
        internal ItemActionDialog3 Owner;

        /// <summary>
        /// Shows the bookmark's tile card beside the laid-out popup.
        /// </summary>
        internal void ApplyLayout()
        {
            if (!Owner.IsDisposed)
            {
                Owner._secondaryDialog = MapTileDialog.Create(Bounds, Owner._bookmark, Owner._lightDismissLayer);
            }
        }
    }
}
