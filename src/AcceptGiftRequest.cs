/// <summary>
/// Server request with id 135 that sends an AccountRequestBody and expects a
/// BuildingUpgradeCompletedTask reply.
/// </summary>
public sealed class AcceptGiftRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask> {
  public AcceptGiftRequest()
    : base(135, "GetBattleReportRequest") {
  }
}
