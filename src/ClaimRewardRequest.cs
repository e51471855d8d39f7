/// <summary>
/// Server request that passes 111 and a looked-up name to its base, with error display turned off.
/// </summary>
public sealed class ClaimRewardRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
	public ClaimRewardRequest():base(111, StringTable.Get(-474691139))
	{
		SetShowErrors(false);
	}
}
