public sealed class GuildCreateRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse> {
    /// <summary>
    /// Sends ProfileUpdateRequest and expects PlayerSyncResponse, with 937 passed to the base
    /// constructor.
    /// </summary>
    public GuildCreateRequest() : base(937, StringTable.igx(-474686190)) {}
}
