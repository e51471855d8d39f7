/// <summary>
/// Server request 132, "GetAllGiftLogic", sending an AccountRequestBody.
/// </summary>
public sealed class InventoryNetTask : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
   public InventoryNetTask() : base(132, "GetAllGiftLogic")
   {
   }
}
