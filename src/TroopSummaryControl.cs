/// <summary>
/// A clickable building control that shows a target's troop total and opens a troop view fitted to
/// the target's state. For targets that are not spied, the constructor shows the sum of active,
/// wounded and stationed troops. CanActivate allows activation only for army-station buildings.
/// OnActivated chooses between a troop selection dialog, an army list, an army troop dialog and a
/// notice. OnTroopDialogClosed removes zero-count troops again after the selection dialog closes.
/// </summary>
public sealed class TroopSummaryControl : ClickableControl
{
	public TroopSummaryControl(UnityEngine.GameObject gameObject, BuildingDialog dialog) : base(StringTable.Get(-474631720), gameObject, dialog)
	{
		// Spied targets skip this block, so this code does not activate either object for them.
		if (this.ResolveTarget().state != CityBase.CityState.Spy)
		{
			base.UIObject.GetChild(StringTable.Get(-474631750)).SetActive(true);
			base.UIObject.GetChild(StringTable.Get(-474631756)).SetActive(true);
			// For example, 100 troops, 20 wounded and 5 stationed show 125.
			base.UIObject.GetChild<UILabel>(StringTable.Get(-474631756)).text = (this.ResolveTarget().TotalTroopCount + this.ResolveTarget().TotalWoundedTroop + this.ResolveTarget().TotalStationedSkeletion).ToString(StringTable.Get(-474631807));
		}
	}

	protected override bool CanActivate()
	{
		// The source data must be present and its footprint must be an army station.
		return this.GetSourceData() != null && this.GetSourceData().Info.Footprint.IsArmyStation;
	}

	/// <summary>
	/// Opens troop details for the target; spied cities are viewable only with spy level above 5.
	/// </summary>
	protected override void OnActivated()
	{
		if (this.ResolveTarget().state != CityBase.CityState.Spy || Player.Current.SpyLevel > 5)
		{
			// Only building type 9 in the normal state gets the selection dialog with both active
			// and wounded troops.
			if (this.GetSourceData().BuildingType == 9L && this.ResolveTarget().state == CityBase.CityState.Normal)
			{
				if (this.ResolveTarget().TotalTroopCount > 0L || this.ResolveTarget().TotalWoundedTroop > 0L)
				{
					// Zero-count entries are removed before the arrays are built, so the dialog
					// lists only troops that exist.
					SH.Model.Troop.RemoveZeroTroops(this.ResolveTarget().troops);
					SH.Model.Troop.RemoveZeroTroops(this.ResolveTarget().woundedTroops);
					this.controller.ShowDialog(TroopSelectionDialog.OpenDialog(this.ResolveTarget(), string.Format(StringTable.Get(-474631778), Localization.Get(StringTable.Get(-474631570)), this.ResolveTarget().TotalTroopCount), this.ResolveTarget().troops.ToArray(), string.Format(StringTable.Get(-474631778), Localization.Get(StringTable.Get(-474631563)), this.ResolveTarget().TotalWoundedTroop), this.ResolveTarget().WoundedTroopsArray, this.ResolveTarget(), this.controller.LightDismissLayer));
					// The handler goes on the dialog just shown, so closing it removes zero-count
					// troops once more.
					this.controller.GetDialog().OnDialogClosed += this.OnTroopDialogClosed;
				}
				else
				{
					MessageDialog2.ShowNotice(Localization.Get(StringTable.Get(-474631587)));
				}
			}
			else if (this.ResolveTarget().armies != null)
			{
				Mineria.GUI.UIDialog.ClearLightDismissDialogs();
				ArmyListDialog3.Show(this.ResolveTarget().armies, this.ResolveTarget().state == CityBase.CityState.Spy);
			}
			else if (this.ResolveTarget().TotalTroopCount > 0L)
			{
				// Spied targets show the count through the spy formatter, so the displayed
				// amount depends on spy level rather than the raw total.
				if (this.ResolveTarget().state == CityBase.CityState.Spy)
				{
					this.controller.ShowDialog(ArmyTroopDialog.Open(string.Format(StringTable.Get(-474631778), Localization.Get(StringTable.Get(-474631622)), Player.Current.FormatSpyAmount(this.ResolveTarget().TotalTroopCount)), this.ResolveTarget().troops.ToArray(), this.ResolveTarget(), this.controller.LightDismissLayer, 0, this.ResolveTarget().army, this.ResolveTarget().state == CityBase.CityState.Spy));
				}
				else
				{
					this.controller.ShowDialog(ArmyTroopDialog.Open(string.Format(StringTable.Get(-474631778), Localization.Get(StringTable.Get(-474631622)), this.ResolveTarget().TotalTroopCount), this.ResolveTarget().troops.ToArray(), this.ResolveTarget(), this.controller.LightDismissLayer, 0, this.ResolveTarget().army, this.ResolveTarget().state == CityBase.CityState.Spy));
				}
			}
			else
			{
				// A target with no armies and no troops gets the same notice as an empty type-9
				// building.
				MessageDialog2.ShowNotice(Localization.Get(StringTable.Get(-474631587)));
			}
		}
		else
		{
			// A spied target with spy level 5 or less gets this message. For example, level 5
			// blocks, and level 6 opens the view.
			MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474626777)));
		}
	}

	private void OnTroopDialogClosed(Mineria.GUI.UIDialog dialog)
	{
		SH.Model.Troop.RemoveZeroTroops(this.ResolveTarget().troops);
		SH.Model.Troop.RemoveZeroTroops(this.ResolveTarget().woundedTroops);
	}
}
