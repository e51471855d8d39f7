/// <summary>
/// Server call that sends a LordInfoRequest to the city map-by-block path and reads a
/// MapCellResponse2.
/// </summary>
public sealed class MapBlockRequest : ServerRequest<LordInfoRequest, MapCellResponse2>
{
	public MapBlockRequest()
		: base(423, "/Client/City/GetMapByBlock")
	{
	}
}
