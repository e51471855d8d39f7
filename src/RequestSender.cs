using System;
using Mineria.Network;

/// <summary>
/// Sends a plain request and hands the response over to a callback.
/// </summary>
public sealed partial class RequestSender
{
    public static void SendRequest(Action a_callback)
    {
        var closure = new RequestClosure();
        closure.Callback = a_callback;
        // The closure keeps the callback until the response arrives, after this method has
        // returned.
        new RequestThree().WithRequest(new BaseRequest()).SetDeferredHandler(new ServerRequest<BaseRequest, SyncResponse>.ResponseCallback(closure.OnResponse));
    }

    private sealed partial class RequestClosure
    {
        internal Action Callback;

        internal void OnResponse(SyncResponse response, ManagedSocket socket)
        {
            Callback();
        }
    }
}
