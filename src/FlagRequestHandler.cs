/// <summary>
/// Request handler with id 162 and its API path, sending an AccountRequestBody, expecting a
/// BuildingUpgradeCompletedTask, with error display turned off.
/// </summary>
public sealed class FlagRequestHandler : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    public FlagRequestHandler() : base(162, "api/time_evolution_seed/push_trigger_values")
    {
        SetShowErrors(false);
    }
}
