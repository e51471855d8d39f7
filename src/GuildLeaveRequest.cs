/// <summary>
/// Request typed over TroopTransferRequest and ArmyBattleResponse, passing 518 and a table string
/// to its base.
/// </summary>
public sealed class GuildLeaveRequest : ServerRequest<TroopTransferRequest, ArmyBattleResponse> {
    public GuildLeaveRequest() : base(518, StringTable.igx(-474690416)) {}
}
