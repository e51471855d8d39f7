/*
 * A dialog whose action button closes it, opens an item dialog, and then asks the server for data
 * for the player's continent. The response handler fills that already-open item dialog when the
 * call succeeds. ActionState carries the item dialog reference from the click to the deferred
 * response.
 */
using Mineria.GUI;
using UnityEngine;

public sealed partial class InviteDialog : DialogBase
{

    public static InviteDialog Create()
    {
        var dialog = UIDialog.CreateDialog<InviteDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474659378));
        // Must run after CreateDialog, because it relies on _actionButton already being bound from
        // the prefab.
        dialog.InitializeInviteDialog();
        return dialog;
    }

    void InitializeInviteDialog()
    {
        SetTitle(Localization.Get(StringTable.Get(-474659358)));
        _actionButton.gameObject.SetActive(true);
        MineriaExtensions.GetEventListener(_actionButton).onClick = new UIEventListener.VoidDelegate(OnInviteClicked);
    }

    private void OnInviteClicked(GameObject sender)
    {
        var state = new ActionState();
        // The item dialog is opened before the request is sent, so Result is already set when the
        // deferred response arrives.
        CloseDialog();
        state.Result = ItemListDialog3.OpenItemDialog(null);
        var request = new LordFetchRequest();
        var body = new AccountRequestBody();
        // The request is scoped by the current player's continent details, so Player.Current must
        // be loaded before the button is clicked.
        body.SetContinentId(Player.Current.Continent.Details.jor);
        request.WithRequest(body).SetDeferredHandler(new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(state.OnResponse));
    }

    private sealed partial class ActionState
    {
        internal ItemListDialog3 Result;

        /// <summary>
        /// The offer that came back fills the item dialog opened before the request.
        /// </summary>
        internal void OnResponse(BuildingUpgradeCompletedTask response, ManagedSocket socket)
        {
            // On failure nothing happens, and the item dialog stays open without a selection.
            if (Mineria.Network.BaseResponse.SUCCESS(response))
            {
                Result.SetSelection(response.Research);
            }
        }
    }
}
