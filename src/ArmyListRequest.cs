/// <summary>
/// Server request built with id 122 and name "ArmyListRequest", typed on AccountRequestBody and
/// BuildingUpgradeCompletedTask.
/// </summary>
public sealed class ArmyListRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    public ArmyListRequest()
        : base(122, "ArmyListRequest")
    {
    }
}
