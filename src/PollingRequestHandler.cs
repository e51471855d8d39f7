/*
 * Server request with code 5: BaseRequest in, TechSyncResponse out, errors not shown.
 */
using Mineria.Network;

public sealed class PollingRequestHandler : ServerRequest<BaseRequest, TechSyncResponse>
{
    public PollingRequestHandler()
      : base(5, "armies_move")
    {
        this.SetShowErrors(false);
    }
}
