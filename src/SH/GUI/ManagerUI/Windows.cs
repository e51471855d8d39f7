namespace SH.GUI.ManagerUI
{
	/// <summary>
	/// Opens the windows that several dialogs link to.
	/// </summary>
	public static class Windows
	{
		public static void GotoStore()
		{
			SH.GUI.Dialog.ShopDialog.Show();
		}
	}
}
