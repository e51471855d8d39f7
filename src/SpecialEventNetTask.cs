/// <summary>
/// Server request 515, "FriendHandleLogic", sending a TroopTransferRequest.
/// </summary>
public sealed class SpecialEventNetTask : ServerRequest<TroopTransferRequest, ArmyBattleResponse>
{
   public SpecialEventNetTask() : base(515, "FriendHandleLogic")
   {
   }
}
