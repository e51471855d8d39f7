/// <summary>
/// Server request with id 130, sending AccountRequestBody and expecting
/// BuildingUpgradeCompletedTask.
/// </summary>
public sealed class GuildRankRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
	public GuildRankRequest()
		: base(130, StringTable.Get(-474691808))
	{
	}
}
