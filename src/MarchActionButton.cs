/*
 * Map cell action that starts a march. It is available only for an open, non-arena-restricted cell
 * away from the area center on a continent open for war. Activating it opens the army list in the
 * base's map dialog, but asks for confirmation first when buff 0 is active and the cell is a
 * collision target.
 */
using System;
using UnityEngine;

public sealed class MarchActionButton : MapCellControl
{
    public MarchActionButton(GameObject parent, SH.GUI.Dialog.MapActionDialog mapDialog) : base(StringTable.Get(-474629944), parent, mapDialog)
    {
    }

    protected override bool _CanActivate()
    {
        var cell = GetSelectedCell();
        // Every condition must hold. Arena cells qualify only when the arena is open, and
        // non-arena cells are not limited by that condition.
        return cell != null
            && cell.IsOpenForMarch(Player.Current)
            && cell.Continent.IsCurrentlyOpenForWar
            && cell.Type != 1
            && !cell.Continent.IsNearAreaCenter(cell.X, cell.Y)
            && !cell.Continent.IsWorldMap
            && (!cell.IsInsideArena || cell.IsInsideOpenArena);
    }

    protected override void _OnActivate()
    {
        // Whether the buff is active is judged against server time, not the local clock.
        if (Player.Current.IsBuffActive(0, ServerClock.GetServerNow()) && GetSelectedCell().IsCollisionTarget)
        {
            // The duration shown in the prompt comes from the session lifetime setting, formatted
            // in the long form.
            string duration = TextHelper.FormatDurationAs(TimeSpan.FromSeconds(GameSettings2.Current.SessionLifetimeSeconds), TextHelper.DurationFormat.Long);
            ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.Get(-474630924)), string.Format(Localization.Get(StringTable.Get(-474630958)), duration))
                .AddSelectionHandler(new ConfirmDialog2.DialogCallback(OnConfirm));
        }
        else
        {
            // Without the prompt, the army list is opened with false as its third argument. The
            // confirmed path in OnConfirm passes true.
            dialog.SecondaryDialog = ArmyListDialog2.CreateArmyListDialog(GetSelectedCell(), dialog.LightDismissLayer, false);
        }
    }

    private void OnConfirm(int result)
    {
        // Only a result of 0 proceeds; any other result leaves the map dialog unchanged.
        if (result == 0)
        {
            dialog.SecondaryDialog = ArmyListDialog2.CreateArmyListDialog(GetSelectedCell(), dialog.LightDismissLayer, true);
        }
    }
}
