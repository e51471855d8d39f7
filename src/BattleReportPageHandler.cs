/// <summary>
/// Request with id 927 that fetches a page of reports.
/// </summary>
public sealed class BattleReportPageHandler : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    public BattleReportPageHandler() : base(927, StringTable.igx(-474687047))
    {
    }
}
