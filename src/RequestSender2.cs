/// <summary>
/// Server request constructed with code 905 that sends a ProfileUpdateRequest and expects a
/// PlayerSyncResponse.
/// </summary>
public sealed class RequestSender2 : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    public RequestSender2() : base(905, StringTable.GetString(-474686923))
    {
    }
}
