/// <summary>
/// Server request 154, "GiveGiftLogic", sending an AccountRequestBody.
/// </summary>
public sealed class CastleInfoNetTask : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
   public CastleInfoNetTask() : base(154, "GiveGiftLogic")
   {
   }
}
