/*
 * Shows a popup menu for a map cell with two buttons. Each button sends a server request carrying
 * the cell's X and Y, its continent id and the item type, then closes the popup straight away. The
 * deferred response handlers run after that close, so they use the ItemsDialog, cell and item
 * saved at initialization and check whether the ItemsDialog has been disposed before touching it.
 * On success, that list is refreshed with the returned army items or closed.
 */
using System;
using System.Collections.Generic;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

public sealed class MapCellActionDialog : AnchoredPopupDialog
{
	private ItemInfoDialog _infoDialog;

	private ItemsDialog _dialogInstance;

	private MapCell _dialogCell;

	private Item _dialogItem;

	protected void _InitializeDialog(Rect bounds, Item item, ItemsDialog itemsDialog, MapCell mapCell)
	{
		// Light dismiss with no full-screen effect keeps the map visible and lets a tap outside
		// close the menu.
		_backgroundMode = BackgroundMode.LightDismiss;

		_fullScreenEffect = FullScreenEffect.Disabled;

		_animation = AnimationType.Expand;

		// Button 0 runs the map action and button 1 runs the collect action; these indices set the
		// order in which the buttons are laid out.
		ButtonSpec[] buttons = new ButtonSpec[2];

		buttons[0] = new ButtonSpec
		{
			ObjectPath = item.IsMapAction ? "PRIMARY_LARGE" : StringTable.igx(-474664173),

			OnPressed = new Action(_OnMapAction)
		};

		buttons[1] = new ButtonSpec
		{
			ObjectPath = "SECONDARY_LARGE",

			OnPressed = new Action(_OnCollect)
		};

		UIWidget[] widgets = CreateButtons(DialogObject, buttons);

		SetMessage(Localization.Get("MAP_MENU_TEXT1"));

        Rect contentRect = LayoutPopup(bounds, widgets, 16f, 12f, 20f, 6f, ArrowSide.None);

        // Positioning is queued instead of done inline. The x offset uses integer division, so a
        // 1080-wide screen gives -540, and y is 5% of the screen height below the origin.
        UpdateManager.BeginInvoke(() => 
        {
            this.BottomCenter(new Vector2(Screen.width / -2, Screen.height * -0.05f));
        });

        // These references outlive the popup and are read by the deferred response handlers.
        _dialogInstance = itemsDialog;

		_dialogCell = mapCell;

		_dialogItem = item;
	}

	protected override void _DestroyDialog()
	{
        ResourceHelper.DestroyAndClear(ref _infoDialog);

		base._DestroyDialog();
	}

	private void _OnMapAction()
	{
        // The cell coordinates go into the Season and Count fields and the continent id into
        // PlayerName, which is the layout that LordInfoRequest uses here.
        new RequestTwo().WithRequest(new LordInfoRequest 
        {
            Season = _dialogCell.X,

            Count = _dialogCell.Y,

            PlayerName = _dialogCell.Continent.Id,

            Slot = _dialogItem.Type

        }).SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(_OnAction));

		// Closes before the reply arrives, so _OnAction may run after this popup has been torn
		// down.
		CloseDialog();
    }

	private void _OnCollect()
	{
		// Sends the same payload as _OnMapAction, but through a different request type and with a
		// different response handler.
		new GuildActionRequest2().WithRequest(new LordInfoRequest
		{
			Season = _dialogCell.X,

			Count = _dialogCell.Y,

			PlayerName = _dialogCell.Continent.Id,

			Slot = _dialogItem.Type

		}).SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(_OnCollectResponse));

		CloseDialog();
    }

	public static MapCellActionDialog Create(Rect bounds, Item item, ItemsDialog itemsDialog, MapCell mapCell)
	{
		return CreateDialog<MapCellActionDialog>(GameViewHelper.GetRootObject(), "MapMenu", bounds, item, itemsDialog, mapCell);
	}

	private void _OnAction(MapCellResponse2 response, ManagedSocket socket)
	{
		if (BaseResponse.SUCCESS(response))
		{
			// A map-action item closes the whole item list on success, without refreshing it and
			// without applying the item.
			if (_dialogItem.IsMapAction)
			{
				if (!_dialogInstance.IsDisposed)
				{
					_dialogInstance.CloseDialog();
				}
			}
			else
			{
				if (!_dialogInstance.IsDisposed)
				{
					// The list contents are replaced in place with the server's items; an empty or
					// missing army closes the list instead.
					if (response.Army != null && response.Army.Items != null && response.Army.Items.Length > 0)
					{
                        _dialogInstance.GetItems().Clear();

                        _dialogInstance.GetItems().AddRange(response.Army.Items);
					}
					else
					{
						_dialogInstance.CloseDialog();
					}
				}

				// Runs for every successful non-map-action reply, even when the item list is
				// already disposed.
				Player.Current.ApplyItem(_dialogItem);
			}
		}
	}

	/// <summary>
	/// Moves the popup so that the middle of its content's bottom edge is at the given point.
	/// </summary>
	private void BottomCenter(Vector2 point)
	{
		UIWidget content = DialogObject.GetChild<UIWidget>("bg_content");
		// Height is an int, so half of it is truncated: a 200-high content at point.y -54 puts the
		// dialog origin at y 46. The z coordinate is kept.
		DialogObject.transform.localPosition = new Vector3(point.x, point.y + content.height / 2, DialogObject.transform.localPosition.z);
	}

	private void _OnCollectResponse(MapCellResponse2 response, ManagedSocket socket)
	{
		if (BaseResponse.SUCCESS(response))
		{
			// Same refresh as the non-map-action branch of _OnAction, but the item is not applied
			// to the player.
			if (response.Army != null && response.Army.Items != null && response.Army.Items.Length > 0)
			{
				if (!_dialogInstance.IsDisposed)
				{
                    _dialogInstance.GetItems().Clear();

                    _dialogInstance.GetItems().AddRange(response.Army.Items);
				}
			}
			else if (!_dialogInstance.IsDisposed)
			{
				_dialogInstance.CloseDialog();
			}
		}
	}
}
