/// <summary>
/// Server request with code 129 on the "mail/delete" path that does not show errors.
/// </summary>
public sealed class NotificationRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    public NotificationRequest() : base(129, "mail/delete")
    {SetShowErrors(false);}
}
