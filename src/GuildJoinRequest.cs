public sealed class GuildJoinRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse> {
    /// <summary>
    /// Sends ProfileUpdateRequest and expects PlayerSyncResponse, with 937 passed to the base
    /// constructor.
    /// </summary>
    public GuildJoinRequest() : base(937, StringTable.igx(-474686190)) {}
}
