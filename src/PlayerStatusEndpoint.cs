/// <summary>
/// Request id 418, sending LordInfoRequest and expecting MapCellResponse2.
/// </summary>
public sealed class PlayerStatusEndpoint : ServerRequest<LordInfoRequest, MapCellResponse2>
{
    public PlayerStatusEndpoint()
        : base(418, StringTable.igx(-474693224))
    {
    }
}
