using System;
using System.Collections.Generic;
using Mineria.GUI;
using UnityEngine;
using Mineria.Data;
using SH.Model;

public sealed class ArmyListDialog2 : UIDialog
{
	#region private List<UIControl> _listCellGroups
	
	private List<UIControl> _listCellGroups;
	#endregion

	#region protected void _InitializeDialog(MapCell Cell, int LightDismissLayer, bool IsUnderTrapAttack)
	
	/// <summary>
	/// Lists the player's armies that are not marching and are not at the cell, nearest by travel
	/// time first, with the main city always on top.
	/// </summary>
	protected void _InitializeDialog(MapCell Cell, int LightDismissLayer, bool IsUnderTrapAttack)
	{
		// Clear animation
		_animation = UIDialog.AnimationType.None;
		// We need to pop this dialog up, no darkening, and just dismiss by touching outside,
		_backgroundMode = UIDialog.BackgroundMode.LightDismiss;
		// Do not obscure area, the player can still have change to divert or recall armies
		_fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
		// Assign layer
		_lightDismissLayer = LightDismissLayer;

		var sv = DialogObject.GetChild<UIScrollView>(StringTable.igx(-474624463));

		// Initialize list rows
		_listCellGroups = new List<UIControl>();

		for (int i = 0; i < Player.Current.Report.Armies.Count; i++)
		{
			// Skip self marching armies
			if (Player.Current.Report.Armies[i].IsMarching)
				continue;

			var armyCell = new MarchTargetControl(sv.gameObject, Player.Current.Report.Armies[i], Cell, true, IsUnderTrapAttack);
			// Armies at distance near zero are already at the cell and are destroyed, not listed.
			if (armyCell.GetDistance() > 0.001F)
			{
				_listCellGroups.Add(armyCell);
			}
			else ResourceHelper.DestroyAndClear(ref armyCell);
		}

		// Sort by travel time
		_listCellGroups.Sort((a, b) => Math.Sign((a as MarchTargetControl).GetTravelSeconds() - (b as MarchTargetControl).GetTravelSeconds()));
		// Add my city
		_listCellGroups.Insert(0, new MarchTargetControl(sv.gameObject, Player.Current.MainCity, Cell, true, IsUnderTrapAttack));

		// Arrange controls inside scrollview
		UIControl.ArrangeControlsInScrollView(sv, _listCellGroups, 920, 280, -20);

		// Move to position
		DialogObject.transform.localPosition = new Vector3(0, AppEnvironment.GetManualScreenSize().y/-2.0f+480.0f, DialogObject.transform.localPosition.z);
	}
	#endregion

	#region protected override void _DestroyDialog()
	
	protected override void _DestroyDialog()
	{
		for (int i = 0; i < _listCellGroups.Count; i++)
		{
			_listCellGroups[i].Dispose();
		}

		base._DestroyDialog ();
	}
	#endregion

	public static ArmyListDialog2 CreateArmyListDialog(MapCell Cell, int LightDismissLayer, bool IsUnderTrapAttack)
	{
		return UIDialog.CreateDialog<ArmyListDialog2>(GameViewHelper.GetRootObject(), StringTable.igx(-474667420), Cell, LightDismissLayer, IsUnderTrapAttack);
	}
}
