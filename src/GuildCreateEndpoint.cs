/// <summary>
/// A ServerRequest pairing ProfileUpdateRequest with PlayerSyncResponse, built with the number 939.
/// </summary>
public sealed class GuildCreateEndpoint : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    public GuildCreateEndpoint()
        : base(939, StringTable.igx(-474686781))
    {
    }
}
