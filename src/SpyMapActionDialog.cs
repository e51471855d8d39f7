/*
 * Map cell action that offers spying on the selected cell. _CanActivate allows it only on cells
 * the player doesn't own, off the world map and outside closed arenas. The cell must be a camp, a
 * fortress, a city, a throne outside the player's guild, or owned land, and any army there must be
 * stationed. _OnActivate checks spy level, attack state and protection in that order and shows a
 * message for the first that fails. Otherwise it asks for confirmation when buff 0 is active on an
 * owned cell, or opens the secondary cell dialog directly.
 */
using System;
using UnityEngine;
using SH.Model;

public sealed class SpyMapActionDialog : MapCellControl
{
    public SpyMapActionDialog(GameObject root, SH.GUI.Dialog.MapActionDialog dialog)
        : base(StringTable.igx(-474629073), root, dialog)
    { }

    protected override bool _CanActivate()
    {
        bool available = false;
        if (GetSelectedCell() != null && !GetSelectedCell().IsOwnedBy(Player.Current) && !GetSelectedCell().Continent.IsWorldMap)
        {
            // Arena cells pass only when the arena is open.
            if (!GetSelectedCell().IsInsideArena || GetSelectedCell().IsInsideOpenArena)
            {
                // Camp and fortress kinds pass whatever their type. Other kinds fall back to the
                // cell type, and any type not listed stays unavailable.
                switch (GetSelectedCell().Info.Kind)
                {
                    case MapCellKind.Camp:
                    case MapCellKind.Fortress:
                        available = true;
                        break;
                    default:
                        switch (GetSelectedCell().Type)
                        {
                            case MapCell.MAP_CELL_TYPE_CITY:
                                available = true;
                                break;
                            case MapCell.MAP_CELL_TYPE_THRONE:
                                // A throne held by the player's own guild can't be spied on.
                                available = !GetSelectedCell().IsOwnedByGuildMember(Player.Current);
                                break;
                            case MapCell.MAP_CELL_TYPE_LAND:
                                available = GetSelectedCell().HasOwner;
                                break;
                        }
                        break;
                }
            }
        }

        // An army on an otherwise valid cell keeps it available only while stationed. A cell
        // without an army stays available.
        if (GetSelectedCell() != null && GetSelectedCell().Army != null && available)
        {
            available = GetSelectedCell().Army.State == Army.ARMY_STATE_STATION;
        }
        return available;
    }

    protected override void _OnActivate()
    {
        if (Player.Current.SpyLevel > 0)
        {
            if (!GetSelectedCell().IsUnderAttack)
            {
                if (!GetSelectedCell().IsProtected)
                {
                    // Confirmation is asked only when buff 0 is active at server time and the cell
                    // has an owner. Its message shows SessionLifetimeSeconds as a long duration.
                    if (Player.Current.IsBuffActive(0, ServerClock.GetServerNow()) && GetSelectedCell().HasOwner)
                    {
                        ConfirmDialog2.CreateConfirmDialog(
                            Localization.Get(StringTable.igx(-474630924)),
                            string.Format(Localization.Get(StringTable.igx(-474630958)), TextHelper.FormatDurationAs(TimeSpan.FromSeconds(GameSettings2.Current.SessionLifetimeSeconds), TextHelper.DurationFormat.Long)))
                            .AddSelectionHandler(new ConfirmDialog2.DialogCallback(OnSpyConfirmed));
                    }
                    else
                    {
                        dialog.SecondaryDialog = DialogFactory2.Show(GetSelectedCell(), dialog.LightDismissLayer);
                    }
                }
                else
                {
                    // Shows the time left until protection ends, measured on the server clock.
                    MessageDialog2.ShowNotice(string.Format(Localization.Get(StringTable.igx(-474630992)), TextHelper.FormatDuration(GetSelectedCell().ProtectedUntil - ServerClock.GetServerNow())));
                }
            }
            else
            {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_TARGET_UNDER_ATTACK);
            }
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_SPY_TECH_NOT_READY);
        }
    }

    private void OnSpyConfirmed(int button)
    {
        // Only button 0 proceeds, and any other choice drops the action.
        if (button == 0)
        {
            dialog.SecondaryDialog = DialogFactory2.Show(GetSelectedCell(), dialog.LightDismissLayer);
        }
    }
}
