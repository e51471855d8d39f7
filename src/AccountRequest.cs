/*
 * Declares the server request that sends AccountRequestBody and expects
 * BuildingUpgradeCompletedTask, under code 131.
 */
using Mineria.Network;
using Mineria.Utils;

public sealed class AccountRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
	public AccountRequest(): base(131, StringTable.igx(-474691617))
	{
		return;
	}
}
