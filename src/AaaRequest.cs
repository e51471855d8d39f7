public sealed class AaaRequest : ServerRequest<TroopTransferRequest, ArmyBattleResponse>
{
    /// <summary>
    /// Endpoint 505; the base class binds the request and response types.
    /// </summary>
    public AaaRequest() : base(505, StringTable.igx(-474690165)) { }
}
