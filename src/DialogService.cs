/// <summary>
/// Closes the light-dismiss popups (the building menu) once its action is confirmed.
/// </summary>
public static class DialogService
{
	public static void gmq()
	{
		Mineria.GUI.UIDialog.ClearLightDismissDialogs();
	}
}
