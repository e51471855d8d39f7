/// <summary>
/// The inventory data that the full sync sends (FullSyncResponse.Events), kept for the session.
/// </summary>
public sealed class InventoryData
{
	public static InventoryData Current { get; set; }
}
