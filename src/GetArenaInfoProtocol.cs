/// <summary>
/// Server request binding message id 149 to PlayerActionRequest and CityOverviewResponse.
/// </summary>
public sealed class GetArenaInfoProtocol : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
    public GetArenaInfoProtocol()
        : base(149, StringTable.Get(-474685874))
    {
    }
}
