public sealed class ChatHistoryRequest : ServerRequest<TroopTransferRequest, ArmyBattleResponse>
{
    /// <summary>
    /// Endpoint 505; the base class binds the request and response types.
    /// </summary>
    public ChatHistoryRequest() : base(505, StringTable.igx(-474690165)) { }
}
