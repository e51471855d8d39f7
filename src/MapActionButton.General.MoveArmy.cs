/*
 * Map action for speeding up the player's own army. It is offered only for an owned army that is
 * ready for a speed-up and not on the world map, and it is grayed once the speed-up count reaches
 * the limit or ShowLoadingProgress is set. Activating it merges the shop and usable items returned
 * for 16 into an options dialog with a remaining-time hint per item. Picking an affordable item
 * sends the request and sets ShowLoadingProgress.
 */
using SH.Model;
using SH.GUI.Dialog;
using UnityEngine;
using System;

public sealed class SpeedUpItemAction : MapCellControl
{
	public SpeedUpItemAction(GameObject uiButtonObject, MapActionDialog mapActionDialog) :
	base("SpeedUpArmy", uiButtonObject, mapActionDialog)
	{
	}

	protected override bool _CanActivate()
	{
		var result = (GetSelectedCell() != null) && (GetSelectedCell().Army != null) && 
			GetSelectedCell().Army.IsOwnedBy(Player.Current) && 
			GetSelectedCell().Army.IsReadyForSpeedUp && !GetSelectedCell().Continent.IsWorldMap;

		if (result)
		{
			// Grayscale UI
			UIObject.Grayscale(GetSelectedCell().Army.SpeedUpCount >= GameSettings2.Current.MaxGuildMembersPreview || GetSelectedCell().Army.ShowLoadingProgress);
		}

		return result;
	}

	protected override void _OnActivate()
	{
		// Only marching armies without a request in flight go on to the item list.
		if (GetSelectedCell().Army != null && GetSelectedCell().Army.IsMarching && !GetSelectedCell().Army.ShowLoadingProgress)
		{
			if (GetSelectedCell().Army.SpeedUpCount < GameSettings2.Current.MaxGuildMembersPreview)
			{
				var candidateItems = SH.Model.Item.MergItems(ItemCatalog.Current.GetShopItemsAsItems(16), Player.Current.GetUsableItems(16));

				var itemData = new ItemReward[candidateItems.Count];
				for (int i = 0; i < itemData.Length; i++)
				{
					// Each entry gets GetHintMessageText as its Drop callback, so the hint is
					// computed per item.
					itemData[i] = new ItemReward()
					{
						Item = candidateItems[i],
						Drop = GetHintMessageText,
					};
				}

				var selectionDialog = OptionsDialog.ShowDialog(OptionsDialog.DialogMode.None, itemData, dialog.LightDismissLayer, new UnityEngine.Rect());
				selectionDialog.AddItemListener(OnItemSelected);
				dialog.SecondaryDialog = selectionDialog;
			}
			else
			{
				MessageDialog2.ShowNotice(TextHelper.FormatLocalized("MAX_BOOST_QUANTITY", new object[] { GameSettings2.Current.MaxGuildMembersPreview }));
			}
		}
	}

	// Return localized hint message of the army
	private string GetHintMessageText(Item selectedItem)
	{
		// This default text stays when the army is not marching or the item lacks attribute 16.
		var retval = Localization.Get(StringTable.Get(-474629967));
		if (GetSelectedCell().Army != null && GetSelectedCell().Army.IsMarching)
		{
			var speedUp = selectedItem.Info.FindAttribute(16);
			if (speedUp != null)
			{
				// Example: 600 seconds remaining and an attribute value of 25 shows 450 seconds.
				retval = TextHelper.FormatSeconds(GetSelectedCell().Army.RemainingTime * (1f - (speedUp.Value / 100f)));
			}
		}
		return retval;
	}

	private void OnItemSelected(Item selectedItem)
	{
		dialog.ShowInfo();
		if (GetSelectedCell().Army != null && GetSelectedCell().Army.IsMarching && GetSelectedCell().Army.IsReadyForSpeedUp)
		{
			// Affordability is checked for one of the item type first, so ShowLoadingProgress
			// turns on only when a request is actually sent; nothing in this class turns it off.
			if (Player.Current.CanAfford(selectedItem.Type, 1))
			{
				GetSelectedCell().Army.ShowLoadingProgress = true;
				new BattleRequest2().WithRequest(new TroopTransferRequest()
				{
					TargetName = GetSelectedCell().Army.ArmyID,
					X = selectedItem.Type
				});
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
			}
		}
	}
}
