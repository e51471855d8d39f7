/*
 * Opens a building information dialog when the header is activated, built from this control's
 * resolved target and source data.
 */
using UnityEngine;

public sealed class BuildingHeaderControl : ClickableControl
{
	public BuildingHeaderControl(GameObject parent, BuildingDialog dialog) : base(StringTable.igx(-474630390), parent, dialog)
	{
	}

	/// <summary>
	/// Passes the controller's light-dismiss layer to the new dialog, so the dialog is tied to that
	/// layer of the calling controller.
	/// </summary>
	protected override void OnActivated()
	{
		controller.ShowDialog(BuildingDialog2.CreateInfoDialog(ResolveTarget(), GetSourceData(), controller.LightDismissLayer));
	}
}
