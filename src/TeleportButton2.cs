/*
 * A map action button that moves the player's main city to the selected cell. _CanActivate decides
 * whether the button shows and whether it is greyed. While the city's teleport cools down, it
 * registers a per-second callback through which OnUpdate shows the remaining time, then
 * unregisters and rechecks. _OnActivate runs a chain of checks that each show a message and stop,
 * then opens an item picker. The chosen item leads to a local teleport, possibly behind a
 * confirmation, or to an advanced teleport to another continent open for war. Small context
 * objects carry the picker, cell and item into these callbacks.
 */
using System;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

public sealed partial class TeleportButton2 : MapCellControl, IUpdatable
{
	public TeleportButton2(GameObject uiObject, SH.GUI.Dialog.MapActionDialog actionDialog)
		: base(StringTable.igx(-474628622), uiObject, actionDialog)
	{
	}

	/// <summary>
	/// This runs each second while registered. While the button is alive and the main city exists
	/// and is cooling down, the countdown child shows the remaining seconds. Otherwise the callback
	/// is removed, and if the button is not disposed the countdown is hidden and cleared and
	/// _CanActivate is rerun to refresh the greyscale.
	/// </summary>
	public void OnUpdate()
	{
		if (!IsDisposed && Player.Current.MainCity != null && !Player.Current.MainCity.IsTeleportAvailable)
		{
			MineriaExtensions.GetChild(UIObject, StringTable.igx(-474622543)).SetActive(true);
			MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.igx(-474622543)).text = TextHelper.FormatSeconds(Player.Current.MainCity.RemainingTeleportCooldown);
			return;
		}

		// The callback is also removed when the button is disposed or there is no main city, so it
		// stops in every case that shows no countdown.
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
		if (!IsDisposed)
		{
			MineriaExtensions.GetChild(UIObject, StringTable.igx(-474622543)).SetActive(false);
			MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.igx(-474622543)).text = string.Empty;
			_CanActivate();
		}
	}

	protected override bool _CanActivate()
	{
		MapCell cell = GetSelectedCell();
		// The base rules are: an unowned tile of type 0 on a continent open for war, not on the
		// world map, not inside a closed arena, and not rejected by IsNearAreaCenter.
		bool visible = cell != null
			&& cell.Type == 0
			&& cell.Continent.IsCurrentlyOpenForWar
			&& !cell.HasOwner
			&& !cell.Continent.IsWorldMap
			&& (!cell.IsInsideArena || cell.IsInsideOpenArena)
			&& !cell.Continent.IsNearAreaCenter(cell.X, cell.Y);

		// A player eligible for relocation, on a kingdom cell outside a warzone, sees the button
		// only on a homeland cell that is not in foreign land.
		if (visible && Player.Current.IsEligibleForRelocation && !cell.IsInsideWarzone && cell.Continent.IsKingdom)
		{
			if (!cell.IsHomeland || cell.IsInsideForeignLand)
			{
				visible = false;
			}
		}

		// During a cross-kingdom war, a cell on the player's continent is hidden when the main
		// city sits on another continent, unless that continent's Details.jot is 2.
		if (visible
			&& cell.Continent.IsUnderCrossKingdomWar
			&& cell.Continent == Player.Current.Continent
			&& Player.Current.MainCity != null
			&& Player.Current.MainCity.Continent != cell.Continent
			&& Player.Current.MainCity.Continent.Details.jot != 2)
		{
			visible = false;
		}

		if (visible)
		{
			CityBase city = Player.Current.MainCity;
			// The button stays visible but greyed under conditions that mirror several refusals in
			// _OnActivate: foreign land, a guild homeland closed to enemies, an attack on the cell
			// or the city, cooldown, IsOpenForTeleport, or a continent not available to the city's
			// continent.
			MineriaExtensions.Grayscale(UIObject,
				cell.IsInsideForeignLand
				|| cell.IsInsideOtherGuildHomeland && !cell.Section.IsGuildHomelandAllowEnemyTeleport
				|| (cell.IsUnderAttack || city.IsUnderAttack || !city.IsTeleportAvailable || !cell.IsOpenForTeleport(city))
				|| !cell.Continent.IsAvailableTo(city.Continent.Id));

			if (!city.IsTeleportAvailable)
			{
				// OnUpdate is called at once so the countdown appears before the first tick.
				UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
				OnUpdate();
			}
		}

		return visible;
	}

	protected override void _DisposeInternal()
	{
		// This stops the per-second callback once the button is disposed.
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
		base._DisposeInternal();
	}

	private void TeleportTo(MapCell cell, int itemId)
	{
		// The pending object keeps the cell and item for the confirmation callback.
		PendingTeleport pending = new PendingTeleport();
		pending.cell = cell;
		pending.itemId = itemId;

		// A confirmation is asked first when ShopRefreshLimit is positive and the continent has no
		// Details or lacks TeleportCooldownAfterAttack; otherwise the teleport is sent at once.
		// Both paths call LocalTeleport with the same cell and item.
		if (GameSettings2.Current.ShopRefreshLimit > 0
			&& (pending.cell.Continent.Details == null || !pending.cell.Continent.Details.TeleportCooldownAfterAttack))
		{
			ConfirmDialog.ShowOnce(Localization.Get(StringTable.igx(-474630924)), Localization.Get(StringTable.igx(-474628654)), StringTable.igx(-474628688), new Action(pending.OnConfirmed));
			return;
		}

		Player.Current.MainCity.LocalTeleport(pending.cell, pending.itemId);
	}

	protected override void _OnActivate()
	{
		// The first failing check shows its message and stops, so a cell that fails several checks
		// reports only the earliest.
		MapCell cell = GetSelectedCell();

		if (!cell.Continent.IsAvailableTo(Player.Current.MainCity.Continent.Id))
		{
			MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474626894)));
			return;
		}

		if (cell.IsUnderAttack)
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_TARGET_UNDER_ATTACK);
			return;
		}

		CityBase city = Player.Current.MainCity;
		if (!cell.IsOpenForTeleport(city))
		{
			MessageDialog2.ShowMessage(TextHelper.FormatLocalized(StringTable.igx(-474628512), new object[] { GameSettings2.Current.MaxTutorialSteps }));
			return;
		}

		if (!city.IsTeleportAvailable)
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_IN_COOLDOWN);
			return;
		}

		// The city's grid position is turned into a world position to find the cell under the
		// city, whose attack state is checked besides the city's own.
		MapCell cityCell = ContinentManager.Instance.GetMapCellAtWorldPosition(city.Continent.ToWorldPosition(new Vector2(city.PosX, city.PosY)));
		if (cityCell.IsUnderAttack || Player.Current.MainCity.IsUnderAttack)
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_UNDER_ATTACK);
			return;
		}

		if (!ContinentManager.Instance.IsClearOfOtherCities(cell))
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_NEAR_CITY);
			SH.Scene.MainScene.SetMapFollowing(true);
			return;
		}

		if (cell.IsInsideForeignLand)
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_IN_OTHER_FACTION);
			return;
		}

		if (cell.IsInsideOtherGuildHomeland && !cell.Section.IsGuildHomelandAllowEnemyTeleport)
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_OTHER_GUILD_HOMELAND);
			return;
		}

		// Same Id value means a local move, which allows a throne holder only if IsClearOfProtectedCities accepts the
		// cell. A different Id value needs the continent to be open for war and refuses throne
		// holders entirely.
		if (cell.Continent.Id == Player.Current.MainCity.Continent.Id)
		{
			TeleportSelection selection = new TeleportSelection();
			selection.owner = this;
			if (Player.Current.MainCity.HasThrone && !ContinentManager.Instance.IsClearOfProtectedCities(cell))
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_THRONE_NO_NEAR_SHIELD);
				SH.Scene.MainScene.SetMapFollowing(true);
				return;
			}

			// Both branches offer only the item of type 70 in the picker and make the picker the
			// map dialog's secondary dialog.
			ItemReward[] rewards = new ItemReward[] { new ItemReward { Item = Player.Current.FindOrCreateItem(70) } };
			selection.optionsDialog = OptionsDialog.ShowDialog(OptionsDialog.DialogMode.Use, rewards, dialog.LightDismissLayer, default(Rect));
			selection.optionsDialog.AddItemListener(new ValueCallback<Item>(selection.OnItemChosen));
			dialog.SecondaryDialog = selection.optionsDialog;
		}
		else if (cell.Continent.IsCurrentlyOpenForWar)
		{
			WarTeleportContext warContext = new WarTeleportContext();
			warContext.owner = this;
			if (Player.Current.MainCity.HasThrone)
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_THRONE_NO_XK_TELEPORT);
				return;
			}

			ItemReward[] rewards = new ItemReward[] { new ItemReward { Item = Player.Current.FindOrCreateItem(70) } };
			warContext.optionsDialog = OptionsDialog.ShowDialog(OptionsDialog.DialogMode.Use, rewards, dialog.LightDismissLayer, default(Rect));
			warContext.optionsDialog.AddItemListener(new ValueCallback<Item>(warContext.OnItemChosen));
			dialog.SecondaryDialog = warContext.optionsDialog;
		}
	}

	private sealed partial class TeleportSelection
	{
		internal OptionsDialog optionsDialog;
		internal TeleportButton2 owner;

		/// <summary>
		/// Closes the picker and teleports to the selected cell with the chosen item.
		/// </summary>
		internal void OnItemChosen(Item item)
		{
			optionsDialog.CloseDialog();
			// The cell is read again when the item is chosen, so it is whatever is selected then,
			// not when the picker opened.
			owner.TeleportTo(owner.GetSelectedCell(), item.Type);
		}

		private sealed class CellSelectionContext
		{
			internal MapCell cell;
			internal TeleportSelection selection;
			internal ItemSelectionContext itemContext;
		}

		private sealed class ItemSelectionContext
		{
			internal Item item;
			internal TeleportSelection selection;
		}

		private sealed class CellItemContext
		{
			internal MapCell cell;
			internal TeleportSelection selection;
			internal ItemSelectionContext itemContext;
		}
	}

	private sealed partial class WarTeleportContext
	{
		internal OptionsDialog optionsDialog;
		internal TeleportButton2 owner;

		/// <summary>
		/// Closes the picker and moves the main city into the kingdom at war with the chosen item.
		/// </summary>
		internal void OnItemChosen(Item item)
		{
			optionsDialog.CloseDialog();
			// As in TeleportSelection, the target is the cell selected at the moment the item is
			// chosen.
			Player.Current.MainCity.AdvancedTeleport(owner.GetSelectedCell(), item.Type);
		}
	}

	private sealed partial class PendingTeleport
	{
		internal MapCell cell;
		internal int itemId;

		internal void OnConfirmed()
		{
			// This runs after the user confirms, using the cell and item captured when TeleportTo
			// ran.
			Player.Current.MainCity.LocalTeleport(cell, itemId);
		}
	}
}
