/// <summary>
/// Server request with id 115 that turns off error display when constructed.
/// </summary>
public sealed class GuildSearchRequest : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
	public GuildSearchRequest()
		: base(115, StringTable.Get(-474685901))
	{
		SetShowErrors(false);
	}
}
