/*
 * Shows a light-dismiss popup with three buttons that store a troop array in the player's slot 0,
 * 1 or 2. Each button gets its label when it is found, and pressing it calls SelectSlot with that
 * button's fixed index. An empty slot is written at once, while an occupied one first opens a
 * confirm dialog whose callback does the write. Writing sends a transfer request, stores the
 * troops in the player's slot and shows a message with the one-based slot number. The popup closes
 * right after the press either way.
 */
using System;
using System.Linq;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed partial class TroopSelectDialog : AnchoredPopupDialog
{
	protected void _InitializeDialog (Rect rect, Troop[] troops)
	{
		InitContext context = new InitContext ();
		context.troops = troops;
		context.owner = this;
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
		_animation = AnimationType.Expand;

		UIWidget[] buttons = CreateButtons (DialogObject, new ButtonSpec[] {
			new ButtonSpec {
				// All three specs share one object path and differ only in their press handler and
				// label.
				ObjectPath = StringTable.Get (-474669236),
				OnPressed = new System.Action (context.SelectFirstSlot),
				OnFound = new ValueCallback<GameObject> (SetFirstSlotLabel)
			},
			new ButtonSpec {
				ObjectPath = StringTable.Get (-474669236),
				OnPressed = new System.Action (context.SelectSecondSlot),
				OnFound = new ValueCallback<GameObject> (SetSecondSlotLabel)
			},
			new ButtonSpec {
				ObjectPath = StringTable.Get (-474669236),
				OnPressed = new System.Action (context.SelectThirdSlot),
				OnFound = new ValueCallback<GameObject> (SetThirdSlotLabel)
			}
		});

		SetMessage (Localization.Get (StringTable.Get (-474669267)));
		LayoutPopup (rect, buttons, 16f, 12f, 20f, 6f, ArrowSide.Right);
	}

	private void SelectSlot (int index, Troop[] troops)
	{
		SelectContext context = new SelectContext ();
		context.index = index;
		context.troops = troops;
		context.owner = this;
		if (Player.Current.GetTroops (context.index) != null) {
			// The message shows the slot as one-based, so index 0 appears as 1.
			ConfirmDialog2.CreateConfirmDialog (Localization.Get (StringTable.Get (-474630924)), Localization.Format (StringTable.Get (-474669261), context.index + 1))
				.AddSelectionHandler (new ConfirmDialog2.DialogCallback (context.OnConfirmed));
		} else {
			TransferTroops (context.index, context.troops);
		}
		// Closing right after opening the confirm dialog works because SelectContext holds the
		// index and troops until the answer arrives.
		CloseDialog ();
	}

	private void TransferTroops (int index, Troop[] troops)
	{
		// No response handler is attached, and the local slot is set on the next line without
		// waiting for the server.
		new RecallSoldiersRequest ().WithRequest (new TroopTransferRequest {
			X = index,
			Troops = troops
		});
		Player.Current.SetTroops (index, Troop.CopyTroops (troops).ToArray ());
		MessageDialog2.ShowMessage (Localization.Format (StringTable.Get (-474669296), index + 1));
	}

	public static TroopSelectDialog ShowDialog (Rect rect, Troop[] troops)
	{
		return UIDialog.CreateDialog<TroopSelectDialog> (GameViewHelper.GetRootObject (), "TimeLimitGift/Dialog/TimeLimitGiftDrawDialog", rect, troops);
	}

	private static void SetFirstSlotLabel (GameObject button)
	{
		// Labels are one-based: slot index 0 is shown as 1.
		button.GetChild<UILabel> (StringTable.Get (-474624785)).text = Localization.Format (StringTable.Get (-474669069), 1);
	}

	private static void SetSecondSlotLabel (GameObject button)
	{
		button.GetChild<UILabel> (StringTable.Get (-474624785)).text = Localization.Format (StringTable.Get (-474669069), 2);
	}

	private static void SetThirdSlotLabel (GameObject button)
	{
		button.GetChild<UILabel> (StringTable.Get (-474624785)).text = Localization.Format (StringTable.Get (-474669069), 3);
	}

	private sealed partial class InitContext
	{
		internal Troop[] troops;
		internal TroopSelectDialog owner;

		internal void SelectFirstSlot ()
		{
			owner.SelectSlot (0, troops);
		}

		internal void SelectSecondSlot ()
		{
			owner.SelectSlot (1, troops);
		}

		internal void SelectThirdSlot ()
		{
			owner.SelectSlot (2, troops);
		}
	}

	private sealed partial class SelectContext
	{
		internal int index;
		internal Troop[] troops;
		internal TroopSelectDialog owner;

		/// <summary>
		/// Only the first button overwrites the occupied slot.
		/// </summary>
		internal void OnConfirmed (int button)
		{
			if (button == 0) {
				owner.TransferTroops (index, troops);
			}
		}
	}
}
