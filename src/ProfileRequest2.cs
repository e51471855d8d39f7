/// <summary>
/// Server request with code 900 on the "announcement/list" path.
/// </summary>
public sealed class ProfileRequest2 : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    public ProfileRequest2() : base(900, "announcement/list") { }
}
