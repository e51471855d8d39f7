/// <summary>
/// Container class for a guild members request.
/// </summary>
public sealed class GuildMembersRequest2 : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    /// <summary>
    /// Request id 917; sends a ProfileUpdateRequest body and expects a PlayerSyncResponse.
    /// </summary>
    public GuildMembersRequest2() : base(917, StringTable.Get(-474686436))
    {
    }
}
