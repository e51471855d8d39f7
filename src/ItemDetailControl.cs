/*
 * Displays a text template's name, icon and description, growing the control's height to fit the
 * wrapped description. Pressing the child button, when a template is set, opens a referral gift
 * dialog with no offer and sends a request keyed by the template's Key. A successful response
 * fills that dialog's selection from the response's Research field, but only if the dialog is
 * still open. ConfirmContext carries the opened dialog from the click to the response callback.
 */
using System;
using Mineria.GUI;
using UnityEngine;

using Object = UnityEngine.Object;
using amc = StringTable;

sealed partial class ItemDetailControl : UIControl
{
    private UIPrefabLoader _prefabLoader;
    private UIWidget _widget;
    private TextTemplate _template;

    public ItemDetailControl(GameObject gameObject)
        : base(amc.igx(-474644842), gameObject)
    {
        _prefabLoader = MineriaExtensions.GetChild<UIPrefabLoader>(UIObject, amc.igx(-474638855));
        _widget = UIObject.GetComponent<UIWidget>();

        // The click handler is attached once, here, and stays for the control's lifetime.
        MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(UIObject, amc.igx(-474632861), amc.igx(-474640013))).onClick = new UIEventListener.VoidDelegate(OnBtnItemOnPress);
    }

	public UIWidget GetWidget()
	{
		return _widget;
	}

	public TextTemplate GetSelectedItem()
    {
        return _template;
    }

	public void SetItem(TextTemplate p)
    {
        _template = p;
        // Passing null clears the stored template, but Refresh does nothing for null, so the old
        // content stays on screen.
        Refresh();
    }

    private void Refresh()
    {
        if (_template != null)
        {
			MineriaExtensions.GetChild<UILabel>(UIObject, amc.igx(-474639079)).text = _template.Name;
            _prefabLoader.Prefab = _template.Icon;

            UILabel description = MineriaExtensions.GetChild<UILabel>(UIObject, amc.igx(-474638871));
            // The description wraps to the control width less 604 units, which Refresh reserves
            // for the rest of the row.
            description.width = _widget.width - 604;
            description.text = _template.Description;

            // Height is the larger of 80 and the printed description height, plus 130. Example: a
            // 50-unit description gives 210 and a 200-unit one gives 330. Anchors are reset so
            // children follow the new size.
            _widget.height = (int)Mathf.Max(80, description.printedSize.y) + 130;
            WidgetLayoutHelper.ResetAnchors(UIObject);
        }
    }

	private void OnBtnItemOnPress(GameObject gameObject)
	{
        if (_template != null)
        {
            ConfirmContext context = new ConfirmContext();
            context.owner = this;
            // The dialog opens before the request is sent, so it is already showing while the
            // response is awaited.
            context.source = ReferralGiftDialog.OpenReferralGift((GiftOffer)null);
            new ArmyListWindow().WithRequest(new AccountRequestBody(){
                Region = _template.Key
            }).SetDeferredHandler(new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(context.OnGiftResponse));
        }
	}

    private sealed partial class ConfirmContext
    {
        internal ReferralGiftDialog source;
        internal ItemDetailControl owner;

        /// <summary>
        /// The gift dialog opens empty and shows the gift the server answers with.
        /// </summary>
        internal void OnGiftResponse(BuildingUpgradeCompletedTask response, ManagedSocket socket)
        {
            if (Mineria.Network.BaseResponse.SUCCESS(response) && !source.IsDisposed)
            {
                source.SetSelection(response.Research);
            }
        }
    }
}
