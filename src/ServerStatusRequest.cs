/// <summary>
/// Passes 402 and a string-table value to a ServerRequest typed by LordInfoRequest and
/// MapCellResponse2, and adds nothing else.
/// </summary>
public sealed class ServerStatusRequest : ServerRequest<LordInfoRequest, MapCellResponse2>
{
    public ServerStatusRequest() : base(402, StringTable.igx(-474692835)) 
    {
    }
}
