/// <summary>
/// Binds command 159 to its request and response types.
/// </summary>
public sealed class CancelMarchRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    public CancelMarchRequest()
        : base(159, StringTable.Get(-474691766))
    {
    }
}
