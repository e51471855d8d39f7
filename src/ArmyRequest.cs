/// <summary>
/// Server call that sends a ProfileUpdateRequest to the resource map path and reads a
/// PlayerSyncResponse.
/// </summary>
public sealed class ArmyRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
	public ArmyRequest()
		: base(929, "/Client/Common/GetResourceMap")
	{
	}
}
