using UnityEngine;

/// <summary>
/// The stats entry of the building dialog. It keeps the base control's behaviour: it is shown
/// for a building that reacts to clicks.
/// </summary>
public sealed class BuildingStatsControl : ClickableControl
{
	public BuildingStatsControl(GameObject parent, BuildingDialog dialog) : base("BuildingStatsControl", parent, dialog)
	{
	}
}
