/*
 * Map-cell action control for moving the player's main city to an empty land cell in another
 * kingdom. _CanActivate decides whether the action applies and greys it out when a blocking
 * condition holds. While the teleport cooldown runs, it registers a decisecond update so OnUpdate
 * can show the countdown. Once the cooldown ends, OnUpdate unregisters, clears the label and
 * re-runs _CanActivate. _OnActivate repeats the blocking checks and shows the message for the
 * first one that fails. If all pass, it opens an item dialog, and
 * TeleportDialogContext.OnItemChosen performs the teleport with the chosen item.
 */
using UnityEngine;
using Mineria.GUI;
using Mineria.Utils;

using SH.GUI.Dialog;
using SH.Model;
using SH.Scene;

/// <summary>
/// Deals with the logic to teleport.
/// </summary>
public sealed partial class TeleportButton3 : MapCellControl, IUpdatable
{
    /// <summary>
    /// Constructs a new TeleportButton3.
    /// </summary>
    /// <param name="UIObject">The UIObject.</param>
    /// <param name="Dialog">The Dialog.</param>
    public TeleportButton3(GameObject UIObject, MapActionDialog Dialog) : base("TeleportDialog", UIObject, Dialog)
    {

    } // End of constrcutor: TeleportButton3

    /// <summary>
    /// Update called every frame.
    /// </summary>
    public void OnUpdate()
    {
        // The countdown branch runs only while the control is alive, a main city exists and its
        // teleport is still cooling down; any other case falls to the cleanup branch.
        if (!IsDisposed && Player.Current.MainCity != null && !Player.Current.MainCity.IsTeleportAvailable)
        {
            UIObject.GetChild("Cooldown").SetActive(true);
            UIObject.GetChild<UILabel>("Cooldown").text = TextHelper.FormatSeconds(Player.Current.MainCity.RemainingTeleportCooldown);
        }
        else
        {
            // Unregistering comes first so the callback stops even when the control is already
            // disposed; only a live control touches its UI and re-evaluates its state.
            UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Decisecond);
            if (!IsDisposed)
            {
                UIObject.GetChild("Cooldown").SetActive(false);
                UIObject.GetChild<UILabel>("Cooldown").text = string.Empty;
                _CanActivate();
            }
        }
    } // End of method: OnUpdate

    /// <summary>
    /// #seealso Mineria.Data.EventDispatcher.Dispose
    /// </summary>
    protected override void _DisposeInternal()
    {
        // OnUpdate checks IsDisposed, but unregistering here keeps UpdateManager from calling this
        // control again after disposal.
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Decisecond);
        base._DisposeInternal();
    } // End of method: _DisposeInternal

    /// <summary>
    /// Disables the button if teleport is not applicable.
    /// </summary>
    protected override bool _CanActivate()
    {
        // The null check on the selected cell comes before every other use of it, so an empty
        // selection short-circuits to false. The target must lie in a kingdom continent other than
        // the player's, be unowned land, not be on the world map, fail IsMapTypeAvailable and not
        // be open for war.
        bool result = Player.Current.IsEmperor && (GetSelectedCell() != null) && GetSelectedCell().Continent.IsKingdom && GetSelectedCell().Continent.Id != Player.Current.Continent.Id
        && (GetSelectedCell().Type == MapCell.MAP_CELL_TYPE_LAND) && !GetSelectedCell().HasOwner
        && !GetSelectedCell().Continent.IsWorldMap && !GetSelectedCell().Continent.IsMapTypeAvailable(GetSelectedCell().X, GetSelectedCell().Y) && !GetSelectedCell().Continent.IsCurrentlyOpenForWar;

        if (result && Player.Current.IsInsideArena)
        {
            // Inside an arena, a main city in the Winterwood or Firestorm region hides the action;
            // all other region types keep the result.
            switch (Player.Current.MainCity.Continent.Details.RegionType)
            {
                case RegionType.Winterwood:
                case RegionType.Firestorm:
                    result = false;
                    break;
            }
        }

        if (result)
        {
            // An applicable button stays usable but is drawn grey when any condition that
            // _OnActivate rejects with a message holds.
            UIObject.Grayscale((GetSelectedCell().IsUnderAttack || Player.Current.MainCity.IsUnderAttack || !Player.Current.MainCity.IsTeleportAvailable || !GetSelectedCell().IsOpenForTeleport(Player.Current.MainCity) || !GetSelectedCell().Continent.IsAvailableTo(Player.Current.MainCity.Continent.Id)));
            if (!Player.Current.MainCity.IsTeleportAvailable)
            {
                // OnUpdate is called right after registering, so the countdown shows at once
                // instead of on the first tick. It re-enters _CanActivate only once the cooldown
                // is over, so this does not recurse.
                UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Decisecond);
                OnUpdate();
            }
        }

        return result;
    } // End of method: DisableButtonIfNotApplicable

    /// <summary>
    /// Handles the teleport button click.
    /// </summary>
    protected override void _OnActivate()
    {
        // The checks are nested in order; the first one that fails shows its own message and
        // nothing else happens.
        if (GetSelectedCell().Continent.IsAvailableTo(Player.Current.MainCity.Continent.Id))
        {
            if (!GetSelectedCell().IsUnderAttack)
            {
                CityBase city = Player.Current.MainCity;
                if (GetSelectedCell().IsOpenForTeleport(city))
                {
                    if (city.IsTeleportAvailable)
                    {
                        TeleportDialogContext dialogContext;
                        TeleportTargetContext targetContext = new TeleportTargetContext();
                        targetContext.Cell = ContinentManager.Instance.GetMapCellAtWorldPosition(city.Continent.ToWorldPosition(new Vector2(city.PosX, city.PosY)));

                        if (!targetContext.Cell.IsUnderAttack && !Player.Current.MainCity.IsUnderAttack)
                        {
                            if (ContinentManager.Instance.IsClearOfOtherCities(GetSelectedCell()))
                            {
                                dialogContext = new TeleportDialogContext();
                                dialogContext.Target = targetContext;

                                // The throne check comes after the contexts are built but before
                                // any dialog opens, so a city with a throne gets only the error.
                                if (Player.Current.MainCity.HasThrone)
                                {
                                    MessageDialog2.ShowErrorCode(ServerError.ERROR_THRONE_NO_XK_TELEPORT);
                                    return;
                                }

                                ItemReward[] types = { new ItemReward { Item = Player.Current.FindOrCreateItem(70) } };
                                targetContext.Cell = GetSelectedCell();
                                // The dialog offers a single entry built from the player's item of
                                // type 70, which FindOrCreateItem returns or creates.
                                dialogContext.Dialog = OptionsDialog.ShowDialog(OptionsDialog.DialogMode.Default, types, dialog.LightDismissLayer, default(Rect));
                                dialogContext.Dialog.AddItemListener(new ValueCallback<Item>(dialogContext.OnItemChosen));
                                // Storing the item dialog as the secondary dialog ties it to the
                                // owning map dialog.
                                dialog.SecondaryDialog = dialogContext.Dialog;
                            }
                            else
                            {
                                MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_NEAR_CITY);
                                MainScene.SetMapFollowing(true);
                            }
                        }
                        else
                        {
                            MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_UNDER_ATTACK);
                        }
                    }
                    else
                    {
                        MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_IN_COOLDOWN);
                    }
                }
                else
                {
                    // This message is shown when the selected cell is not open for teleport from
                    // this city; its argument is MaxTutorialSteps.
                    MessageDialog2.ShowMessage(TextHelper.FormatLocalized(StringTable.igx(-474628512), new object[] { GameSettings2.Current.MaxTutorialSteps }));
                }
            }
            else
            {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_TARGET_UNDER_ATTACK);
            }
        }
        else
        {
            MessageDialog2.ShowMessage(Localization.Get("Tile out of Continent Range"));
        }
    } // End of method: ActionButtonClicked

    /// <summary>
    /// Holds the item dialog opened for a teleport.
    /// </summary>
    private sealed partial class TeleportDialogContext
    {
        /// <summary>
        /// The item dialog.
        /// </summary>
        internal OptionsDialog Dialog;

        /// <summary>
        /// The teleport target.
        /// </summary>
        internal TeleportTargetContext Target;

        /// <summary>
        /// Closes the item dialog and teleports the main city across kingdoms to the target cell.
        /// </summary>
        internal void OnItemChosen(Item item)
        {
            Dialog.CloseDialog();
            // Target.Cell is already the selected cell here, because it was reassigned before the
            // dialog opened; the chosen item's type is passed along with it.
            Player.Current.MainCity.AdvancedTeleport(Target.Cell, item.Type);
        }
    } // End of class: TeleportDialogContext

    /// <summary>
    /// Holds the cell to teleport to.
    /// </summary>
    private sealed class TeleportTargetContext
    {
        /// <summary>
        /// The target cell.
        /// </summary>
        internal MapCell Cell;
    } // End of class: TeleportTargetContext
} // End of class: TeleportButton3
