/*
 * Builds a light-dismiss popup beside a building with a single button. Pressing it checks that the
 * player can afford one of item 87; if so, the building is instantly demolished, otherwise a
 * not-enough-gems error is shown, and the popup closes either way. A PurchaseState object links
 * the button back to Purchase and, on a later update, opens an item-info hint beside the laid-out
 * popup. That hint is closed when the dialog is destroyed.
 */
using UnityEngine;

using Mineria.Utils;

using Mineria.GUI;

using SH.Model;

public sealed partial class GemPurchaseDialog: AnchoredPopupDialog
{
	private int _itemCount;
	private Building _building;
	private HintDialog _hintDialog;
	
	private static ValueCallback<GameObject> sIconSetup;

	public GemPurchaseDialog()
	{}

	protected void _InitializeDialog(Rect bounds, Building building)
	{
		PurchaseState tState	= new PurchaseState();
		tState.Owner			= this;

		_backgroundMode		= Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
		_fullScreenEffect	= Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
		_animation			= Mineria.GUI.UIDialog.AnimationType.Expand;		
		
		_building			= building;

		// The item count picks the button prefab; with 0 items the active button also shows the
		// catalog price with no decimals, e.g. 12.0 shows as "12".
		_itemCount 			= Player.Current.CountItems(87);

		UIWidget[] tWidgets = AnchoredPopupDialog.CreateButtons(
            DialogObject,
            new AnchoredPopupDialog.ButtonSpec[]
            {
                new AnchoredPopupDialog.ButtonSpec() 
                { 
                    ObjectPath = _itemCount == 0 ? "PH_Btn_DrugActive" : "PH_Btn_Drug",
                    OnFound = sIconSetup ?? (sIconSetup = new ValueCallback<GameObject>(SetIcon)),
                    OnPressed = tState.cef 
                }
            });

        if (_itemCount == 0)
			tWidgets[0].GetChild<UILabel>("text_price").text = ItemCatalog.Current.FindItem(87).Price.ToString("F0");

		this.SetMessage(Localization.Get("DicDecontaminateButton"));

		// The laid-out bounds are stored before ceg runs so the hint is placed beside the final
		// popup.
		tState.Bounds	= this.LayoutPopup(bounds, tWidgets, 18, 12, 20, 6, AnchoredPopupDialog.ArrowSide.Horizontal);

		// Deferred to a later update; ceg checks IsDisposed because the popup may be dismissed
		// before it runs.
		Mineria.Utils.UpdateManager.BeginInvoke(tState.ceg);
	}

	private void Purchase()
	{
		if(Player.Current.CanAfford(87, 1))
			_building.Parent.InstantDemolish(_building);
		else
			MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
			
		CloseDialog();
	}

	protected override void _DestroyDialog()
	{
		// Closes the hint so it does not stay open after its popup is gone.
		if(_hintDialog != null)
		{
			_hintDialog.CloseDialog();
			_hintDialog = null;
		}
		base._DestroyDialog();
	}

	public static GemPurchaseDialog Create(Rect bounds, Building building)
	{
		return Mineria.GUI.UIDialog.CreateDialog<GemPurchaseDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474624522), bounds, building);
	}

	private static void SetIcon(GameObject icon)
	{
		icon.GetComponent<UISprite>().spriteName = "PH_Icon_Medicine";
	}

	private sealed partial class PurchaseState
	{
		internal Rect Bounds;
		internal GemPurchaseDialog Owner;

		internal void cef()
		{
			Owner.Purchase();
		}

		/// <summary>
		/// Shows the medicine item's info beside the laid-out popup.
		/// </summary>
		internal void ceg()
		{
			if (!Owner.IsDisposed)
			{
				Owner._hintDialog = ItemInfoDialog.ShowItemInfo(Bounds, Player.Current.FindOrCreateItem(87), Owner._lightDismissLayer);
			}
		}
	}
}
