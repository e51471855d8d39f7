using Mineria.Network;

/// <summary>
/// Request type code 0x7d, sending an AccountRequestBody and expecting a
/// BuildingUpgradeCompletedTask.
/// </summary>
public sealed class OpponentSearchRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    // Methods
    public OpponentSearchRequest()
        : base(0x7d, StringTable.igx(-474691757))
    {
    }
}
