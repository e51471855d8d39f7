/// <summary>
/// Server call that sends a LordInfoRequest to the resource-map-by-block path and reads a
/// MapCellResponse2.
/// </summary>
public sealed class AllianceRequest : ServerRequest<LordInfoRequest, MapCellResponse2>
{
	public AllianceRequest()
		: base(410, "/Client/Common/GetResourceMapByBLock")
	{
	}
}
