/// <summary>
/// Server request that sends a ProfileUpdateRequest under code 919 and reads a PlayerSyncResponse.
/// </summary>
public sealed class ChangeStatusRequestHandler : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    public ChangeStatusRequestHandler()
      : base(919, "monarchy_setmonarchydescription")
    {
    }
}
