/// <summary>
/// Request handler for DeviceInfoRequest and FullSyncResponse that turns error display off.
/// </summary>
public sealed class DataRequestHandler : ServerRequest<DeviceInfoRequest, FullSyncResponse>
{
	public DataRequestHandler() : base(7, StringTable.igx(-474690514))
	{
		SetShowErrors(false);
	}
}
