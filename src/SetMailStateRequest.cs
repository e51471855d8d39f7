/// <summary>
/// Server request with id 802 that sends a MailActionRequest and expects a BaseResponse.
/// </summary>
public sealed class SetMailStateRequest : ServerRequest<MailActionRequest, Mineria.Network.BaseResponse> {
  public SetMailStateRequest()
    : base(802, "SetMailStarRequest") {
  }
}
