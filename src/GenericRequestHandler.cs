/// <summary>
/// Binds request type 513 to troop-transfer requests and army-battle responses.
/// </summary>
public sealed class GenericRequestHandler : ServerRequest<TroopTransferRequest, ArmyBattleResponse>
{
    public GenericRequestHandler() : base(513, Localization.Common_Login)
    {
    }
}
