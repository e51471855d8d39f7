/*
 * Server request built with id 1206 and name "StartGatherArmyRequest", typed on LookupRequest and
 * BaseResponse.
 */
using Mineria.Network;

public sealed class CityOverviewRequest : ServerRequest<LookupRequest, BaseResponse>
{
    public CityOverviewRequest()
        : base(1206, "StartGatherArmyRequest")
    {
    }
}
