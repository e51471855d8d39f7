/// <summary>
/// Request with id 927 that fetches a page of reports.
/// </summary>
public sealed class GetArmiesRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    public GetArmiesRequest() : base(927, StringTable.igx(-474687047))
    {
    }
}
