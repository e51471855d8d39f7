/*
 * Dialog for choosing a kingdom and one of its four regions, then asking the server to move there
 * after confirmation. The kingdom starts as the player's continent and can be changed through a
 * ChoiceDialog listing each kingdom that is ready; changing it grays the regions the kingdom does
 * not have open and clears the region choice. A region click selects it only if it is open, which
 * moves a selector sprite to it. Confirm rejects an empty choice or the player's own kingdom and
 * faction, and otherwise asks for confirmation, closes and sends the move request behind a
 * blocking dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using Mineria.GUI;

public sealed partial class KingdomSelectDialog : UIDialog {

	private UISprite mSelector;
	private GameObject[] mRegions;
	private UILabel mKingdomLabel;
	private Continent mKingdom;
	/// <summary>
	/// -1 means no region is chosen; valid values are 0 to 3, indexes into mRegions.
	/// </summary>
	private int mSelectedIndex = -1;


	public Continent GetKingdom() {
		return mKingdom;
	}


	public void SetKingdom(Continent kingdom) {
		if (mKingdom != kingdom) {
			mKingdom = kingdom;
			mKingdomLabel.text = mKingdom.KingdomNameWithID;
			for (int i = 0; i < mRegions.Length; i++) {
				// A region is grayed when IsNotScheduled is false for its index;
				// RegionClickContext uses the same check to allow clicks.
				mRegions[i].Grayscale(!GetKingdom().Details.IsNotScheduled(i));
			}
			// A new kingdom drops the old region choice, so confirming needs a fresh pick.
			SetSelectedIndex(-1);
		}
	}


	public int GetSelectedIndex() {
		return mSelectedIndex;
	}


	public void SetSelectedIndex(int index) {
		if (mSelectedIndex != index) {
			mSelectedIndex = index;
			// Out-of-range values, including -1, hide the selector; in range it tweens to 60 units
			// below the region over 0.15 seconds.
			if (0 <= index && index < mRegions.Length) {
				mSelector.gameObject.SetActive(true);
				TweenPosition.Begin(mSelector.gameObject, 0.15f, mRegions[mSelectedIndex].transform.localPosition - Vector3.up * 60f);
			} else {
				mSelector.gameObject.SetActive(false);
			}
		}
	}


	protected void _InitializeDialog() {
		_backgroundMode = UIDialog.BackgroundMode.BlockedAndTapToDismiss;
		_fullScreenEffect = UIDialog.FullScreenEffect.Disabled;

		mSelector = DialogObject.GetChild<UISprite>(StringTable.igx(-474633952));
		mSelector.gameObject.SetActive(false);
		mKingdomLabel = DialogObject.GetChild<UILabel>(StringTable.igx(-474639862), StringTable.igx(-474670244), StringTable.igx(-474622391));

		mRegions = new GameObject[4];
		mRegions[0] = DialogObject.GetChild(StringTable.igx(-474633936));
		mRegions[1] = DialogObject.GetChild(StringTable.igx(-474633972));
		mRegions[2] = DialogObject.GetChild(StringTable.igx(-474633959));
		mRegions[3] = DialogObject.GetChild(StringTable.igx(-474633749));
		for (int i = 0; i < mRegions.Length; i++) {
			// Each region gets its own context object so its handler knows its index.
			RegionClickContext context = new RegionClickContext();
			context.owner = this;
			context.index = i;
			mRegions[i].GetEventListener().onClick += new UIEventListener.VoidDelegate(context.OnRegionClicked);
		}

		DialogObject.GetEventListener(StringTable.igx(-474670244)).onClick = _OnKingdomClick;
		DialogObject.GetEventListener(StringTable.igx(-474633755)).onClick = _OnConfirmClick;

		// Runs last because SetKingdom writes mKingdomLabel and reads mRegions, which are set up
		// above.
		SetKingdom(Player.Current.Continent);
	}


	private void _SendMoveRequest() {
		MoveRequestContext context = new MoveRequestContext();
		context.owner = this;
		context.blockingDialog = BlockingDialog.CreateBlockingDialog();

		TroopRecordDefinition request = new TroopRecordDefinition();
		PlayerActionRequest action = new PlayerActionRequest();
		// Kingdom id and region index travel in the Token and Count fields.
		action.Token = GetKingdom().Id;
		action.Count = GetSelectedIndex();
		action.SetPageAlt(93);
		request.WithRequest(action).SetDeferredHandler(new ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback(context.OnMoveResponse));
	}


	public static KingdomSelectDialog Open() {
		return UIDialog.CreateDialog<KingdomSelectDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474670289));
	}


	private void _OnKingdomClick(GameObject go) {
		KingdomPickerContext context = new KingdomPickerContext();
		context.owner = this;
		context.kingdoms = new List<Continent>();
		foreach (Continent continent in WorldMap.Current.Continents) {
			if (continent.IsKingdom && continent.IsReady)
				context.kingdoms.Add(continent);
		}

		// Stays -1, and the picker receives -1, when the current kingdom is not in the ready list.
		context.selectedIndex = -1;
		string[] names = new string[context.kingdoms.Count];
		for (int i = 0; i < context.kingdoms.Count; i++) {
			names[i] = context.kingdoms[i].KingdomNameWithID;
			if (context.kingdoms[i] == GetKingdom())
				context.selectedIndex = i;
		}

		context.picker = ChoiceDialog.Show(Localization.Get(StringTable.igx(-474649585)), names, 800, 128, context.selectedIndex);
		context.picker.OnDialogClosed += new UIDialog.OnDialogClosedHandler(context.OnPickerClosed);
	}


	private void _OnConfirmClick(GameObject go) {
		if (GetSelectedIndex() == -1) {
			MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474634111)));
		} else if (GetKingdom() == Player.Current.Continent && GetSelectedIndex() == Player.Current.Faction) {
			MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474633887)));
		} else {
			ConfirmDialog2.CreateAlternateDialog(Localization.Get(StringTable.igx(-474630924)), Localization.Get(StringTable.igx(-474633913)))
				.AddSelectionHandler(new ConfirmDialog2.DialogCallback(_OnConfirmResult));
		}
	}


	private void _OnConfirmResult(int result) {
		// Only result 0 proceeds; this dialog closes before the request is sent, and the response
		// handler closes it again on success.
		if (result == 0) {
			CloseDialog();
			_SendMoveRequest();
		}
	}


	private sealed partial class MoveRequestContext {
		internal BlockingDialog blockingDialog;
		internal KingdomSelectDialog owner;

		internal void OnMoveResponse(CityOverviewResponse response, ManagedSocket socket) {
			// Closed on every response, whether it succeeds or not.
			blockingDialog.CloseDialog();
			if (Mineria.Network.BaseResponse.SUCCESS(response)) {
				owner.CloseDialog();
			}
		}
	}

	private sealed partial class RegionClickContext {
		internal int index;
		internal KingdomSelectDialog owner;

		/// <summary>
		/// Selects the region when the kingdom has it open.
		/// </summary>
		internal void OnRegionClicked(GameObject go) {
			if (owner.GetKingdom().Details.IsNotScheduled(index)) {
				owner.SetSelectedIndex(index);
			}
		}
	}

	private sealed partial class KingdomPickerContext {
		internal ChoiceDialog picker;
		internal int selectedIndex;
		internal List<Continent> kingdoms;
		internal KingdomSelectDialog owner;

		internal void OnPickerClosed(UIDialog dialog) {
			// An index outside the list keeps the current kingdom.
			int index = picker.GetSelectedIndex();
			if (index >= 0 && index < kingdoms.Count) {
				owner.SetKingdom(kingdoms[index]);
			}
		}
	}
}
