/// <summary>
/// Server request with id 140, named "Community_RetrieveFeedback".
/// </summary>
public sealed class Request140 : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
	public Request140() : base(140, "Community_RetrieveFeedback")
	{
	}
}
