/// <summary>
/// Server request typed ProfileUpdateRequest to PlayerSyncResponse; the base gets 932 and a
/// StringTable string.
/// </summary>
public sealed class GuildSearchRequestHandler : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
	public GuildSearchRequestHandler() : base(932, StringTable.Get(-474686685))
	{
	}
}
