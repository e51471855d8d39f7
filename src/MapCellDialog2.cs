/*
 * Shows a light-dismiss popup with one attack button anchored to a rect, then opens an item-info
 * dialog beside it once the layout is applied. Pressing the button closes this popup and the items
 * dialog, places a marker at the cell's centre, plays a sound, adds a continent marker, and sends
 * a request built from the cell's continent name, X and Y. The deferred response removes that
 * continent marker, applies the returned items to the current player, stores the gift log and
 * updates the cell on the map. The info dialog is destroyed together with this dialog.
 */
using System;
using Mineria.Audio;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using SH.Model;
using SH.Scene;
using UnityEngine;

public sealed partial class MapCellDialog2 : AnchoredPopupDialog
{
	private ItemInfoDialog itemInfoDialog;
	private ItemsDialog itemsDialog;
	private MapCell mapCell = null;
	private Item item;

	protected void _InitializeDialog (Rect rect, Item item, ItemsDialog itemsDialog, MapCell mapcell)
	{
		InitContext context = new InitContext ();
		context.owner = this;
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
		_animation = AnimationType.Expand;

		this.itemsDialog = itemsDialog;
		this.mapCell = mapcell;
		this.item = item;

		UIWidget[] buttons = CreateButtons (DialogObject, new ButtonSpec[] {
			new ButtonSpec {
				ObjectPath = "Button_Attack", OnPressed = new System.Action (OnAttack)
			}
		});

		SetMessage (Localization.Get ("gift_draw"));
		context.bounds = LayoutPopup (rect, buttons, 16f, 12f, 20f, 6f, ArrowSide.Top);
		// The info dialog opens on a later update with the bounds captured here. ApplyBounds skips
		// it if this popup has been disposed by then.
		UpdateManager.BeginInvoke (new System.Action (context.ApplyBounds));
	}

	protected override void _DestroyDialog ()
	{
		// The info dialog is a separate dialog, so it is destroyed before the base teardown.
		ResourceHelper.DestroyAndClear<ItemInfoDialog> (ref itemInfoDialog);
		base._DestroyDialog ();
	}

	public static MapCellDialog2 ShowDialog (Rect rect, Item item, ItemsDialog itemsDialog, MapCell mapcell)
	{
		return UIDialog.CreateDialog<MapCellDialog2> (GameViewHelper.GetRootObject (), "TimeLimitGift/Dialog/TimeLimitGiftDrawDialog", rect, item, itemsDialog, mapcell);
	}

	void OnAttack ()
	{
		// Both dialogs close before the request is sent. mapCell stays in the field, so it remains
		// usable in OnResponse.
		CloseDialog ();
		itemsDialog.CloseDialog ();

		GameObject marker = ResourceHelper.LoadInstance (StringTable.Get (-474663945));
		// Adds half the cell's footprint on x and z to reach its centre. Example: with Dimension
		// 2, the offset is one tileSize on each axis.
		marker.transform.localPosition = ScreenGeometry.GridToWorld (mapCell.MapLocation)
			+ new Vector3 (mapCell.Info.Dimension * 0.5f * ScreenGeometry.tileSize, 0f, mapCell.Info.Dimension * 0.5f * ScreenGeometry.tileSize);
		AudioManager.PlaySound (StringTable.Get (-474664545));
		// These arguments must match the RemoveMarker call in OnResponse, or the marker is never
		// removed.
		ContinentManager.Instance.AddMarker (mapCell.CenterMapLocation, 11, 2, StringTable.Get (-474664022));

		new PlayerStatusEndpoint ()
			.WithRequest (new LordInfoRequest {
				PlayerName = mapCell.Continent.Name,
				Season = mapCell.X,
				Count = mapCell.Y
			})
			.SetDeferredHandler (new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback (OnResponse));
	}

	void OnResponse (MapCellResponse2 response, ManagedSocket socket)
	{
		// The marker is removed before the success check, so it also goes away when the request
		// fails.
		ContinentManager.Instance.RemoveMarker (mapCell.CenterMapLocation, 11, 2, StringTable.Get (-474664022));
		if (BaseResponse.SUCCESS (response)) {
			// When the army or its items are missing, a permission error is shown, but the gift
			// log and cell update below still run.
			if (response.Army != null && response.Army.Items != null) {
				for (int i = 0; i < response.Army.Items.Length; i++) {
					Player.Current.ApplyItem (response.Army.Items[i]);
				}
				MessageDialog2.ShowMessage (TextHelper.FormatLocalized (StringTable.Get (-474638680), new object[] {
					GiftOffer.FormatItems (response.Army.Items, false)
				}));
			} else {
				MessageDialog2.ShowErrorCode (ServerError.ERROR_NO_PERMISSION);
			}

			Player.Current.Gifts.MapCellGiftLog = response.Reinforcements;
			if (response.Cell != null) {
				// Auto-scroll is turned off before the cell update.
				MainScene.SetMapAutoScroll (false);
				ContinentManager.Instance.UpdateMapCell (response.Cell, 2);
			}
		}
	}

	private sealed partial class InitContext
	{
		internal Rect bounds;
		internal MapCellDialog2 owner;

		/// <summary>
		/// Shows the gift item's details beside the laid-out popup.
		/// </summary>
		internal void ApplyBounds()
		{
			if (!owner.IsDisposed)
			{
				owner.itemInfoDialog = ItemInfoDialog.ShowItemInfo(bounds, owner.item, owner._lightDismissLayer);
			}
		}
	}
}
