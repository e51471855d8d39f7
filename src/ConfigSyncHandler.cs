/*
 * Server request 121 that runs with error messages turned off.
 */
using Mineria;

public sealed class ConfigSyncHandler : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
	public ConfigSyncHandler()
		: base(121, StringTable.igx(-474691233))
	{
		SetShowErrors(false);
	}
}
