/// <summary>
/// Request 139 returning a BuildingUpgradeCompletedTask, with error display turned off.
/// </summary>
public sealed class ReplayRequestHandler : ServerRequest<Mineria.Network.BaseRequest, BuildingUpgradeCompletedTask>
{
    public ReplayRequestHandler() : base(139, StringTable.igx(-474691157))
    {
        SetShowErrors(false);
    }
}
