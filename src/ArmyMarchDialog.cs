using SH.Model;

/// <summary>
/// The details of one of the player's own armies: its troops and what it carries, shown in the
/// troop dialog.
/// </summary>
public static class ArmyMarchDialog
{
	public static ArmyTroopDialog Create(Army army, Player owner, int lightDismissLayer)
	{
		// A null title gives the troop dialog's own title.
		return ArmyTroopDialog.Open(null, army.Troops, owner.MainCity, lightDismissLayer, 0, army, false);
	}
}
