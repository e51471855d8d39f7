using Mineria.Audio;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

/// <summary>
/// ItemListDialog3 component.
/// </summary>
public sealed partial class ItemListDialog3 : ItemListDialog2
{
    //
    // PUBLIC METHODS.
    //

    /// <summary>
    /// Raises the selection changed event.
    /// </summary>
    protected override void OnSelectionChanged()
    {
        if(IsDisposed)
        {
            return;
        }

        DialogObject.GetChild<UISprite>("RootPanel", "CloseButton").spriteName = "CloseNormal";
        DialogObject.GetChild<UILabel>("RootPanel", "CloseButton", "Label").text = Localization.Get("CloseBtn");
        DialogObject.GetChild<UILabel>("RootPanel", "ContentPanel", "ItemNameLabel").text = Localization.Get("LabDetails");

        // The list is rebuilt from scratch on every selection change, so a null selection leaves
        // it empty and shows the NoItems child.
        items.Clear();
        if(selection != null)
        {
            items.AddRange(selection.Items);
            // Items sort by Index first, and Type breaks ties; for example Index 2 Type 5 comes
            // before Index 3 Type 1.
            items.Sort((a, b) =>
            {
                if(a.Index != b.Index)
                {
                    return a.Index.CompareTo(b.Index);
                }
                return a.Type.CompareTo(b.Type);
            });
            DialogObject.GetChild("ContentPanel", "NoItems").SetActive(false);
        }
        else
        {
            DialogObject.GetChild("ContentPanel", "NoItems").SetActive(true);
        }
    }

    /// <summary>
    /// Raises the initialize list event.
    /// </summary>
    protected override void OnInitializeList()
    {
        DialogObject.GetChild("RootPanel", "CloseButton").GetEventListener().onClick = OnCloseClick;
    }

    /// <summary>
    /// Opens the item dialog.
    /// </summary>
    public static ItemListDialog3 OpenItemDialog(GiftOffer offer)
    {
        return CreateDialog<ItemListDialog3>(GameViewHelper.GetRootObject(), "UI/Station/Tech_Lab/Tech_Lab_Detial", offer);
    }

    //
    // PRIVATE METHODS.
    //

    /// <summary>
    /// Handles the close button being clicked.
    /// </summary>
    private void OnCloseClick(GameObject sender)
    {
        // isReady is set on the first click and never cleared here, so later clicks do nothing and
        // at most one request is sent.
        if(isReady)
        {
            return;
        }
        isReady = true;

        DialogObject.GetChild<UISprite>("RootPanel", "CloseButton").spriteName = "ClosePressed";
        CloseDialog();
        // A request is made only when an offer is selected; otherwise closing just plays the plain
        // click sound.
        if (selection != null)
        {
            var state = new RequestState();
            AudioManager.PlaySound("Button3");
            // The blocking dialog is stored in the request state so the deferred handler can reach
            // it when the response arrives.
            state.Request = BlockingDialog.CreateBlockingDialog();
            new CastleInfoNetTask()
                .WithRequest(new AccountRequestBody())
                .SetDeferredHandler(state.OnResponse);
        }
        else
        {
            AudioManager.PlaySound("Click");
        }
    }

    /// <summary>
    /// Holds the state of a pending request.
    /// </summary>
    private sealed partial class RequestState
    {
        internal BlockingDialog Request;

        internal void OnResponse(BuildingUpgradeCompletedTask response, ManagedSocket socket)
        {
            Request.CloseDialog();
        }
    }
}
