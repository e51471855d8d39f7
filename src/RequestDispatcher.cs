using System;
using Mineria.Network;

public sealed partial class RequestDispatcher
{
    // Methods
    public static void SendRequest(Action action)
    {
        // The action is stored in a holder so the immediate handler can run it once the ping reply
        // arrives; nothing is attached for failure.
        ActionHolder holder = new ActionHolder();
        holder.Callback = action;
        new ManagedSocket.PingRequest().WithRequest(new BaseRequest()).SetImmediateHandler(new ServerRequest<BaseRequest, BaseResponse>.ResponseCallback(holder.OnPingReply));
    }

    private sealed partial class ActionHolder
    {
        // Fields
        internal Action Callback;

        internal void OnPingReply(BaseResponse response, ManagedSocket socket)
        {
            Callback();
        }
    }
}
