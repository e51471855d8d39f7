/// <summary>
/// Request code 930. Errors are not shown to the user.
/// </summary>
public sealed class ReportRequest2 : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
  public ReportRequest2()
    : base(930, StringTable.igx(-474686292))
  {
    SetShowErrors(false);
  }
}
