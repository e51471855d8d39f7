/*
 * Handles a network item by scheduling a static reload step through UpdateManager.BeginInvoke,
 * instead of running it during the call. The reload step then checks the active scene. In a
 * BattleScene it only sets the public battleStarted flag. In any other scene it shows a support
 * dialog with the localized request error. The handler carries no request or response data,
 * reports order -4 and is not blocking.
 */
using System;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using SH.Scene;

/// <summary>
/// Handles failed requests by showing a message, or by flagging it while a battle is running.
/// </summary>
public sealed class BattleSceneEntry : IItemHandler
{
    public static bool battleStarted;
    /// <summary>
    /// The delegate is created once, on the first Handle call, and the same Action instance is
    /// reused for every later scheduling.
    /// </summary>
    private static Action reloadAction;

    public int Order()
    {
        return -4;
    }

    public string GetName()
    {
        return GetType().Name;
    }

    public object GetRequest()
    {
        return null;
    }

    public object GetResponse()
    {
        return null;
    }

    public void Handle(object value)
    {
    }

    public Type GetRequestType()
    {
        return typeof(BaseRequest);
    }

    public Type GetResponseType()
    {
        return typeof(BaseResponse);
    }

    public bool IsBlocking()
    {
        return false;
    }

    bool IItemHandler.Handle() { return IsBlocking(); }
    int IItemHandler.ActionCode { get { return Order(); } }
    object IItemHandler.RequestData { get { return GetRequest(); } }
    Type IItemHandler.ResponseType { get { return GetResponseType(); } }

    public void Handle(ManagedSocket socket)
    {
        if (reloadAction == null)
        {
            reloadAction = Reload;
        }
        UpdateManager.BeginInvoke(reloadAction);
    } // End of method: Handle

    public static void ShowBattleMessage()
    {
        SupportTicketHelper.ShowSupportDialog(Localization.Get("OK"), Localization.Get("ERROR_PROCESS_REQUEST"), false, false);
    }

    private static void Reload()
    {
        if (SceneManager.CurrentScene is BattleScene)
        {
            // The error dialog is suppressed during battle and only this flag is set; nothing in
            // this class clears it afterwards.
            battleStarted = true;
            return;
        }

        ShowBattleMessage();
    }
}
