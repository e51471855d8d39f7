/// <summary>
/// Request 146: submits a completed quest (QuestDialog). Its action name is not known, so none is
/// given; the code identifies the request.
/// </summary>
public sealed class RequestAlpha146 : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
	public RequestAlpha146()
		: base(146, null)
	{
	}
}
