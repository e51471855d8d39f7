/*
 * Map action that can be activated for a selected cell off the world map whose army, if any, is
 * not marching; activating it opens the cell menu while mark slots remain.
 */
using SH;
using UnityEngine;

public sealed class MapActionDepartResource : MapCellControl
{
    public MapActionDepartResource(GameObject uiObject, SH.GUI.Dialog.MapActionDialog actionDialog) : base(StringTable.GetString(-474629931), uiObject, actionDialog)
    {
    }

    protected override bool _CanActivate()
    {
        // Besides deciding, this method refreshes the label: it shows the cell's local
        // coordinates, or a localized placeholder when no cell is selected.
        UILabel label = MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.GetString(-474624785));
        string text;
        if (GetSelectedCell() != null) {
            text = GetSelectedCell().LocalCoords;
        } else {
            text = Localization.Get(StringTable.GetString(-474629967));
        }
        label.text = text;
        // A cell on the world map, or one with a marching army, disables the action.
        return (GetSelectedCell() != null && !GetSelectedCell().Continent.IsWorldMap && (GetSelectedCell().Army == null || !GetSelectedCell().Army.IsMarching));
    }

    protected override void _OnActivate()
    {
        // When the mark slots are full, an error is shown instead of the menu. Otherwise the new
        // menu is stored as the action dialog's secondary dialog, using its light-dismiss layer.
        if (Player.Current.Marks.marks.Count < Player.Current.MaxMarks)
        {
            dialog.SecondaryDialog = MapCellMenuDialog.Show(GetSelectedCell(), dialog.LightDismissLayer);
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_MARK_SLOTS_MAX_OUT);
        }
    }
}
