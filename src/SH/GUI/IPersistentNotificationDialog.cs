namespace SH.GUI
{
	/// <summary>
	/// Marks the short notifications that are closed together (by type) before a full-screen
	/// effect or another dialog covers them.
	/// </summary>
	public interface IPersistentNotificationDialog
	{
	}
}
