/// <summary>
/// Server request 156, "GuildGetGiftLogic", sending a PlayerActionRequest with error display
/// switched off.
/// </summary>
public sealed class AccountSyncNetTask : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
   public AccountSyncNetTask() : base(156, "GuildGetGiftLogic")
   {
      SetShowErrors(false);
   }
}
