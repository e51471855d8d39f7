/// <summary>
/// Server request with code 800 on the "mail/read" path, answered with a base response.
/// </summary>
public sealed class ReportSubmitRequest : ServerRequest<MailActionRequest, Mineria.Network.BaseResponse>
{
    public ReportSubmitRequest() : base(800, "mail/read") { }
}
