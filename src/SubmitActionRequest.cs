/// <summary>
/// Server request 164: sends PlayerActionRequest and returns CityOverviewResponse.
/// </summary>
public sealed class SubmitActionRequest : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
    public SubmitActionRequest() : base(164, StringTable.igx(-474685469))
    {
    }
}
