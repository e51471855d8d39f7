/*
 * Shows the first-time buyer popup. Initialisation marks the offer as shown, sends a claim
 * request, sets the message and looks for the first enabled first-time-buyer shop offer. With an
 * offer, the action button becomes a price button marked by an arrow that opens the package.
 * Without one, tapping the shadow closes the dialog.
 */
using UnityEngine;
using Mineria.GUI;

internal sealed partial class FirstTimeDealDialog : DialogBase
{
    private ArrowPointer mArrowPointer;
    private ShopOffer mPackage;

    protected override void _DestroyDialog()
    {
        // The arrow is destroyed before the base dialog is torn down.
        ResourceHelper.DestroyAndClear(ref mArrowPointer);
        base._DestroyDialog();
    }
    

    private void InitAlertPopup()
    {
        // The flag is set as soon as the popup is built, before the player acts on it.
        Player.Current.IsFirstTimeDealOffered = true;

        // The request is sent without a response handler.
        new ClaimRewardRequest2().WithRequest(new AccountRequestBody());

        SetMessage(Localization.Get(StringTable.igx(-474664213)));

        mPackage = null;
        // Offers are scanned in array order, and only the first match is used. A missing offer
        // list leaves mPackage null.
        if(ShopOffers.Current != null && ShopOffers.Current.offers != null)
        {
            for(int i = 0; i < ShopOffers.Current.offers.Length; ++i)
            {
                if(ShopOffers.Current.offers[i].IsFirstTimeBuyer && !ShopOffers.Current.offers[i].IsDisabled)
                {
                    mPackage = ShopOffers.Current.offers[i];
                    break;
                }
            }
        }

        if (mPackage != null)
        { 
            _actionButton.gameObject.SetActive(true);

            _actionButton.GetComponent<UISprite>().spriteName = "brt_byn_off";

            // Disabling UILocalize keeps it from overwriting the formatted title.
            _actionButton.GetChild<UILocalize>("TitleLabel").enabled = false;
            _actionButton.GetChild<UILabel>("TitleLabel").text = Localization.Format(StringTable.igx(-474664201),
                                                                 mPackage.BannerKey,
                                                                 mPackage.DisplayPrice);

            _actionButton.GetEventListener().onClick = OnOfferClicked;

            UIWidget widget = _actionButton.GetComponent<UIWidget>();
            // The button's anchors are moved to -300 and +300 before they are recomputed.
            widget.leftAnchor.absolute = -300;
            widget.rightAnchor.absolute = 300;
            widget.ResetAndUpdateAnchors();

            mArrowPointer = new ArrowPointer(DialogObject);
            mArrowPointer.PointAtWidget(_actionButton.gameObject, ArrowPointer.PointerSide.Bottom);
            mArrowPointer.UIObject.GetComponent<UIWidget>().depth = 25;
        }
        else
        {
            // The shadow close handler is set only when there is no offer.
            Shadow.GetEventListener().onClick = delegate(GameObject go)
            {
                CloseDialog();
            };
        }
    }

    private void OnOfferClicked(GameObject go)
    {
        // The dialog closes before the package dialog opens.
        CloseDialog();
        SH.GUI.Dialog.ItemPackageDialog.Show(mPackage);
    }

    public static FirstTimeDealDialog Create()
    {
        FirstTimeDealDialog dialog = UIDialog.CreateDialog<FirstTimeDealDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474659378));
        // Initialisation runs right after the dialog is created, so every dialog built through
        // Create is filled in.
        dialog.InitAlertPopup();

        return dialog;
    }
}
