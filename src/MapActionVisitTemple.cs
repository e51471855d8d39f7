/*
 * A map action that lets the current player open the army list for a selected cell of type 8 held
 * by a member of their guild. _CanActivate decides whether the action is offered at all.
 * _OnActivate then takes one of three paths: it shows an error for a foreign land, asks for
 * confirmation first, or opens ArmyListDialog2 directly as the action dialog's secondary dialog.
 */
using System;
using UnityEngine;

public sealed class MapActionVisitTemple : MapCellControl
{
    public MapActionVisitTemple(GameObject owner, SH.GUI.Dialog.MapActionDialog actionDialog) : base(StringTable.GetString(-474629847), owner, actionDialog)
    {
    }

    protected override bool _CanActivate()
    {
        // Each condition fetches the selected cell again. The null check comes first, so the later
        // calls only run with a cell. An arena cell qualifies only if it is also inside an open
        // arena, and the cell must hold no army.
        return GetSelectedCell() != null
            && GetSelectedCell().Type == 8
            && GetSelectedCell().IsOwnedByGuildMember(Player.Current)
            && GetSelectedCell().Army == null
            && !GetSelectedCell().Continent.IsWorldMap
            && (!GetSelectedCell().IsInsideArena || GetSelectedCell().IsInsideOpenArena);
    }

    protected override void _OnActivate()
    {
        if (!GetSelectedCell().IsInsideForeignLand)
        {
            // When buff id 0 is active at server time and the cell has an owner, a confirmation
            // showing SessionLifetimeSeconds as a long-format duration comes before the army list.
            // Otherwise the list opens at once.
            if (Player.Current.IsBuffActive(0, ServerClock.GetServerNow()) && GetSelectedCell().HasOwner)
            {
                ConfirmDialog2.CreateConfirmDialog(
                    Localization.Get(StringTable.GetString(-474630924)),
                    string.Format(
                        Localization.Get(StringTable.GetString(-474630958)),
                        TextHelper.FormatDurationAs(TimeSpan.FromSeconds(GameSettings2.Current.SessionLifetimeSeconds), TextHelper.DurationFormat.Long)))
                    .AddSelectionHandler(new ConfirmDialog2.DialogCallback(OnConfirmSelected));
            }
            else
            {
                dialog.SecondaryDialog = ArmyListDialog2.CreateArmyListDialog(GetSelectedCell(), dialog.LightDismissLayer, false);
            }
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_TEMPLE_IN_OTHER_FACTION);
        }
    }

    private void OnConfirmSelected(int button)
    {
        // Only button 0 opens the army list. Any other button index leaves the dialog as it was.
        if (button == 0)
        {
            dialog.SecondaryDialog = ArmyListDialog2.CreateArmyListDialog(GetSelectedCell(), dialog.LightDismissLayer, false);
        }
    }
}
