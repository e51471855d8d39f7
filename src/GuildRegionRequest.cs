/// <summary>
/// Server request that sends a ProfileUpdateRequest and expects a PlayerSyncResponse, built with
/// code 911 and the name "three_army".
/// </summary>
public sealed class GuildRegionRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    public GuildRegionRequest() : base(911, "three_army")
    {
    }
}
