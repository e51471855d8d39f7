/// <summary>
/// Server request with id 108, named "Community_RetrievePost".
/// </summary>
public sealed class Request108 : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
	public Request108() : base(108, "Community_RetrievePost")
	{
	}
}
