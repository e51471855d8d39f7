/// <summary>
/// Request handler with id 152 and its API path, sending a PlayerActionRequest and expecting a
/// CityOverviewResponse.
/// </summary>
public sealed class ArmyRequestHandler : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
    public ArmyRequestHandler() : base(152, "api/lead_town/accelerate_troop")
    {
    }
}
