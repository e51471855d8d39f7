/*
 * Map action button that moves the main city to an unowned type-22 cell, either on the city's
 * continent or on a continent where the player has a war ally. While teleport is on cooldown the
 * button is grayed, and a per-second update shows the remaining cooldown. When the cooldown ends,
 * the update hides the timer and checks again. Activation checks continent access, that neither
 * the target nor the city is under attack, and that teleport is available, then opens an item
 * picker. Choosing an item closes the picker and teleports with that item's type.
 */
using System;

using UnityEngine;

using Mineria.Utils;

/// <summary>
/// Map action button that teleports the main city to the selected cell.
/// </summary>
public sealed partial class TeleportButton : MapCellControl, IUpdatable
{
    public TeleportButton(GameObject uiObject, SH.GUI.Dialog.MapActionDialog actionDialog)
        : base(StringTable.igx(-474630650), uiObject, actionDialog)
    {
    }

    public void OnUpdate()
    {
        string timerName = StringTable.igx(-474622543);
        // Runs until the button is disposed or the cooldown ends. Either way the callback is
        // removed, and only a live button resets the timer and checks again through _CanActivate.
        if (!IsDisposed && Player.Current.MainCity != null && !Player.Current.MainCity.IsTeleportAvailable)
        {
            MineriaExtensions.GetChild(UIObject, timerName).SetActive(true);
            MineriaExtensions.GetChild<UILabel>(UIObject, timerName).text = TextHelper.FormatSeconds(Player.Current.MainCity.RemainingTeleportCooldown);
        }
        else
        {
            UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
            if (!IsDisposed)
            {
                MineriaExtensions.GetChild(UIObject, timerName).SetActive(false);
                MineriaExtensions.GetChild<UILabel>(UIObject, timerName).text = string.Empty;
                _CanActivate();
            }
        }
    }

    protected override void _DisposeInternal()
    {
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        base._DisposeInternal();
    }

    protected override bool _CanActivate()
    {
        var cell = GetSelectedCell();
        // Example: an unowned type-22 cell on another continent passes only if that continent has
        // a war ally relation with the current player.
        bool available = cell != null
            && !cell.HasOwner
            && cell.Type == 22
            && (cell.Continent.Id == Player.Current.MainCity.Continent.Id || cell.Continent.HasWarAlly(Player.Current.Id));
        if (available)
        {
            // Grayed while cooling down; registering the update here starts the countdown display.
            MineriaExtensions.Grayscale(UIObject, !Player.Current.MainCity.IsTeleportAvailable);
            if (!Player.Current.MainCity.IsTeleportAvailable)
            {
                UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
                OnUpdate();
            }
        }
        return available;
    }

    protected override void _OnActivate()
    {
        CityBase city = Player.Current.MainCity;
        // Checks run in order: continent access, selected cell under attack, cooldown, then the
        // city's own cell and the city. Each failure shows its own message.
        if (GetSelectedCell().Continent.IsAvailableTo(city.Continent.Id))
        {
            if (!GetSelectedCell().IsUnderAttack)
            {
                if (city.IsTeleportAvailable)
                {
                    TargetCellContext target = new TargetCellContext();
                    // targetCell first holds the city's current cell so it can be checked for an
                    // attack. It is replaced by the selected cell before the picker opens.
                    target.targetCell = ContinentManager.Instance.GetMapCellAtWorldPosition(city.Continent.ToWorldPosition(new Vector2(city.PosX, city.PosY)));
                    if (!target.targetCell.IsUnderAttack && !city.IsUnderAttack)
                    {
                        TeleportDialogContext context = new TeleportDialogContext();
                        context.targetContext = target;
                        // The picker offers a single item, found or created by id 70.
                        ItemReward[] rewards = new ItemReward[] { new ItemReward { Item = Player.Current.FindOrCreateItem(70) } };
                        target.targetCell = GetSelectedCell();
                        context.dialog = OptionsDialog.ShowDialog(OptionsDialog.DialogMode.Default, rewards, dialog.LightDismissLayer, default(Rect));
                        // The context carries the picker and the target so the choice callback can
                        // close the picker and teleport.
                        context.dialog.AddItemListener(new ValueCallback<SH.Model.Item>(context.OnItemChosen));
                        dialog.SecondaryDialog = context.dialog;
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
                MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_TARGET_UNDER_ATTACK);
            }
        }
        else
        {
            MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474626894)));
        }
    }

    private sealed partial class TeleportDialogContext
    {
        internal OptionsDialog dialog;
        internal TargetCellContext targetContext;

        /// <summary>
        /// Closes the picker and teleports the main city to the chosen cell with the item.
        /// </summary>
        internal void OnItemChosen(SH.Model.Item item)
        {
            // The picker is closed before the teleport call is made.
            dialog.CloseDialog();
            Player.Current.MainCity.TeleportWithItem(targetContext.targetCell, item.Type);
        }

        private sealed class ItemPickContext
        {
            internal SH.Model.Item item;
            internal TargetCellContext context;
            internal TeleportDialogContext parentContext;
        }
    }

    private sealed class TargetCellContext
    {
        internal SH.Model.MapCell targetCell;
    }
}
