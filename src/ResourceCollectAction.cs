/*
 * Map action that sends an army to collect from a free resource cell. It is available only for a
 * selected cell that the current player does not own. The cell must be on a continent that is open
 * for war, is not the world map and is away from the area center. It must also be outside any
 * arena or inside an open one, and hold an unowned resource. When player buff 0 is active and the
 * cell is a collision target, a confirmation shows first and then the army list opens in chained
 * mode.
 */
using Mineria.GUI;
using SH.GUI.Dialog; // MapActionDialog
using UnityEngine;

public sealed class ResourceCollectAction : MapCellControl {
  public ResourceCollectAction(GameObject a, MapActionDialog b)
    : base("DetachFromArmyButton", a, b) {
  }
  protected override bool _CanActivate() {
    var a = false;
    if (GetSelectedCell() != null) {
      // Make sure that target is not our own
      if (!GetSelectedCell().IsOwnedBy(Player.Current)) {
        // Make sure that not in preservation zone
        if (GetSelectedCell().Continent.IsCurrentlyOpenForWar && !GetSelectedCell().Continent.IsWorldMap && !GetSelectedCell().Continent.IsNearAreaCenter(GetSelectedCell().X, GetSelectedCell().Y)) {
          // Make sure arena is standard.
          if (!GetSelectedCell().IsInsideArena || GetSelectedCell().IsInsideOpenArena) {
            // Make sure target is a free resource
            a = GetSelectedCell().IsResource && !GetSelectedCell().HasOwner;
          }
        }
      }
    }
    return a;
  }

  protected override void _OnActivate() {
    if (Player.Current.IsBuffActive(0, ServerClock.GetServerNow()) && GetSelectedCell().IsCollisionTarget) {
      ConfirmDialog2.CreateConfirmDialog(Localization.Get("COLLECT_RESOURCE_TITLE"), string.Format(Localization.Get("COLLECT_RESOURCE_CHAIN"), TextHelper.FormatDurationAs(System.TimeSpan.FromSeconds(GameSettings2.Current.SessionLifetimeSeconds), TextHelper.DurationFormat.S))).AddSelectionHandler(OnConfirmResult);
    } else {
      // Without the buff condition the army list opens directly, in non-chained mode.
      dialog.SecondaryDialog = ArmyListDialog2.CreateArmyListDialog(GetSelectedCell(), dialog.LightDismissLayer, false);
    }
  }

  private void OnConfirmResult(int a) {
    // Only choice 0 goes on, and any other choice closes the confirmation without opening the army
    // list.
    if (a == 0) {
      dialog.SecondaryDialog = ArmyListDialog2.CreateArmyListDialog(GetSelectedCell(), dialog.LightDismissLayer, true); // True = chained
    }
  }
}
