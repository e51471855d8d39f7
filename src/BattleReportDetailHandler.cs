/// <summary>
/// Request 805, sending a MailActionRequest and receiving an ArmyListResponse.
/// </summary>
public sealed class BattleReportDetailHandler : ServerRequest<MailActionRequest, ArmyListResponse>
{
    public BattleReportDetailHandler() : base(805, StringTable.igx(-474693317))
    {
    }
}
