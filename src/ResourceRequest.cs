/// <summary>
/// Server call that sends a ClientInfoRequest to the arena rankings path and reads a
/// GuildEntriesResponse, with error display turned off.
/// </summary>
public sealed class ResourceRequest : ServerRequest<ClientInfoRequest, GuildEntriesResponse>
{
	public ResourceRequest()
		: base(1106, "/Client/GetArenaRankings")
	{
		SetShowErrors(false);
	}
}
