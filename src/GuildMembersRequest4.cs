/// <summary>
/// Request 903: sends a ProfileUpdateRequest, expects a PlayerSyncResponse and shows no errors.
/// </summary>
public sealed class GuildMembersRequest4 : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    public GuildMembersRequest4()
        : base(903, "fetchmap")
    {
        this.SetShowErrors(false);
    }
}
