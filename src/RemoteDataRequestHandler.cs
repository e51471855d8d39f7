/// <summary>
/// Server request typed LordInfoRequest to MapCellResponse2; the base gets 408 and a StringTable
/// string.
/// </summary>
public sealed class RemoteDataRequestHandler : ServerRequest<LordInfoRequest, MapCellResponse2>
{
	public RemoteDataRequestHandler() : base(408, StringTable.Get(-474692873))
	{
	}
}
