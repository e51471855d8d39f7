/// <summary>
/// Server request binding ProfileUpdateRequest to a PlayerSyncResponse reply.
/// </summary>
public sealed class RequestProcessor : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
	public RequestProcessor() : base(914, StringTable.igx(-474686415))
	{
	}
}
