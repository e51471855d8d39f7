/*
 * Declares a ServerRequest pairing PlayerActionRequest with CityOverviewResponse, built with base
 * arguments 107 and "V.A.".
 */
using Mineria.Data;

public sealed class BattleRequest : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
    public BattleRequest() : base(107, "V.A.")
    {
    }
}
