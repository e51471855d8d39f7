/// <summary>
/// Fixes ServerRequest's type arguments to PlayerActionRequest and CityOverviewResponse, with code
/// 151.
/// </summary>
public sealed class AjRequest : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
    public AjRequest() : base(151, StringTable.igx(-474685725)) { }
}
