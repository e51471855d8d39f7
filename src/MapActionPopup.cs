/*
 * Opens a cell dialog as the owner's secondary dialog for the selected map cell, whenever
 * _CanActivate allows it.
 */
using UnityEngine;

public sealed class MapActionPopup : MapCellControl {
    public MapActionPopup(GameObject root, SH.GUI.Dialog.MapActionDialog owner) : base(StringTable.igx(-474630390), root, owner) {
    }

    protected override bool _CanActivate() {
        bool visible = GetSelectedCell() != null;
        if (visible) {
            // World-map cells pass only with type 16. Elsewhere, a marching army passes only if
            // the current player doesn't own it, and other cells pass.
            if (GetSelectedCell().Continent.IsWorldMap) {
                visible = GetSelectedCell().Type == 16;
            } else if (GetSelectedCell().Army != null && GetSelectedCell().Army.IsMarching) {
                visible = !GetSelectedCell().Army.IsOwnedBy(Player.Current);
            }
        }
        return visible;
    }

    protected override void _OnActivate() {
        if (GetSelectedCell() != null) {
            dialog.SecondaryDialog = MapCellDialog.Show(GetSelectedCell(), dialog.LightDismissLayer);
        }
    }
}
