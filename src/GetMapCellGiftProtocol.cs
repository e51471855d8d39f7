/// <summary>
/// Server request binding message id 507 to TroopTransferRequest and ArmyBattleResponse.
/// </summary>
public sealed class GetMapCellGiftProtocol : ServerRequest<TroopTransferRequest, ArmyBattleResponse>
{
    public GetMapCellGiftProtocol()
        : base(507, StringTable.Get(-474690237))
    {
    }
}
