/*
 * Server request that pairs PlayerActionRequest with CityOverviewResponse, built with fixed
 * arguments and error display turned off.
 */
using Mineria.Data;
using Mineria.Utils;

public sealed class TalentWindow : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
    public TalentWindow()
        : base(160, @"Bonker")
    {
        SetShowErrors(false);
    }
}
