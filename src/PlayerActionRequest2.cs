/// <summary>
/// Server request 1205: sends LookupRequest and returns a base response.
/// </summary>
public sealed class PlayerActionRequest2 : ServerRequest<LookupRequest, Mineria.Network.BaseResponse>
{
    public PlayerActionRequest2() : base(1205, StringTable.igx(-474687436))
    {
    }
}
