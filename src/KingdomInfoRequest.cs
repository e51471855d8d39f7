/// <summary>
/// Server call that sends a ProfileUpdateRequest to the city map path and reads a
/// PlayerSyncResponse, with the base class's error display turned off.
/// </summary>
public sealed class KingdomInfoRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
	public KingdomInfoRequest()
		: base(902, "/Client/City/GetMap")
	{
		SetShowErrors(false);
	}
}
