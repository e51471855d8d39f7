/*
 * Server request that pairs AccountRequestBody with BuildingUpgradeCompletedTask, built with fixed
 * base arguments.
 */
using Mineria.Data;
using Mineria.Utils;

public sealed class ArmyListWindow : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    public ArmyListWindow()
        : base(142, @"PvP_Event_01")
    { }
}
