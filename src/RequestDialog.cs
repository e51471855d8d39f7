/*
 * On confirm, shows a blocking dialog and sends the two text inputs to the server, along with the
 * device id, collected device info and the player id. The blocking dialog closes when the response
 * arrives. Show opens the dialog with a blocked background.
 */
using System;

using UnityEngine;

using Object = UnityEngine.Object;

using Mineria.GUI;

public sealed partial class RequestDialog : TwoInputDialog
{
    protected override void OnConfirmed()
    {
        RequestContext context = new RequestContext();
        context.session = BlockingDialog.CreateBlockingDialog();
        ServerRequest<PlayerActionRequest, CityOverviewResponse> request = new ProfileQueryRequest2().WithRequest(new PlayerActionRequest()
        {
            Key = AppEnvironment.GetDeviceId(),
            Title = primaryInput.GetInput().value.Trim().ToLower(),
            Locale = secondaryInput.GetInput().value,
            Filter = DeviceInfo.Collect(),
            Session = Player.Current.Id
        });
        // The handler is added to the existing deferred handlers rather than replacing them.
        request.SetDeferredHandler(request.GetDeferredHandler()
            + new ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback(context.OnResponse));
    }

    public static RequestDialog Show()
    {
        RequestDialog dlg = CreateDialog<RequestDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474669030),
            Localization.Get("ending_launch_tip_15"),
            Localization.Get(StringTable.igx(-474668850)),
            Localization.Get("ending_launch_tip_15"),
            Player.Current.secondaryId);
        
        dlg._backgroundMode = UIDialog.BackgroundMode.Blocked;
        
        return dlg;
    }

    private sealed partial class RequestContext
    {
        /// <summary>
        /// The blocking dialog opened for this request, kept so the response callback can close it.
        /// </summary>
        internal BlockingDialog session;

        internal void OnResponse(CityOverviewResponse response, ManagedSocket socket)
        {
            // The dialog closes whatever the response contains.
            session.CloseDialog();
        }
    }
}
