/// <summary>
/// Server request numbered 118 that sends a PlayerActionRequest and expects a CityOverviewResponse.
/// </summary>
public sealed class ArmyInfoRequest : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
	public ArmyInfoRequest() : base(118, StringTable.Get(-474685506))
	{
	}
}
