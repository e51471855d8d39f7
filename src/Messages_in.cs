/// <summary>
/// Each class binds a numeric message id and a name to a request and response type pair through the
/// ServerRequest base constructor.
/// </summary>
public sealed class Request915Handler : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
	public Request915Handler() : base(915, "TileChangeMessage") {
	}
}

public sealed class Request424Handler : ServerRequest<LordInfoRequest, MapCellResponse2>
{
	public Request424Handler() : base(424, "SubscriptionsLostMessage") {
	}
}

public sealed class Request1104Handler : ServerRequest<ClientInfoRequest, GuildEntriesResponse>
{
	public Request1104Handler() : base(1104, "BuildRecommendedMessage") {
	}
}
