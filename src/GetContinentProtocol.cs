/// <summary>
/// Binds command 159 to its request and response types.
/// </summary>
public sealed class GetContinentProtocol : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    public GetContinentProtocol()
        : base(159, StringTable.Get(-474691766))
    {
    }
}
