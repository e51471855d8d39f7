/*
 * Builds two dialogs. TroopSelectionDialog lays out the player's formation, and the enemy's when
 * it has units, as touchable troop entries. Touching an entry opens a single shared amount popup,
 * and repeated touches raise its amount. A confirmed amount goes to the city page, which dismisses
 * that many troops. ConfirmDialog shows a yes/no prompt; a yes answer is remembered in PlayerPrefs
 * so ShowOnce can skip the prompt later, and the callback runs on either answer.
 */
using UnityEngine;
using System.Collections.Generic;
using Mineria.GUI;
using SH.Model;
using System;

public sealed partial class TroopSelectionDialog : UIDialog
{
	private CityBase _page;
	private UISprite _mySprite;
	private List<TroopItemControl> _myTroopEntries;
	private List<TroopItemControl> _enemyTroopEntries;
	/// <summary>
	/// The one open amount popup, shared by both troop lists. It is null when none is open, cleared
	/// by its close handler, and replaced when another troop is touched.
	/// </summary>
	private TroopAmountDialog _last_touch;

	public TroopSelectionDialog() { }

	protected void _InitializeDialog(CityBase iPage, string myFormationNameLocKey, 
		Troop[] myTroops, string enemyFormationNameLocKey, Troop[] enemyTroops, 
		ITileProvider arrangement, int lightDismissLayer)
	{
		_animation = AnimationType.None;
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
		_lightDismissLayer = lightDismissLayer;

		_page = iPage;
		_mySprite = DialogObject.GetChild<UISprite>("sprite_my_formation");
		_mySprite.GetChild<UILabel>("label_title").text = myFormationNameLocKey;

		var entryParent = ResourceHelper.AddResourceChild(Constant.Prefabs.GenericPlaceHolder, _mySprite.gameObject);
		entryParent.transform.localPosition = new Vector3(0, -100f, 0);

		// When the main hero is inside the city, it is added at the front as a one-unit troop so
		// it fills the first slot; the touch handler never opens a popup for it.
		if (GameSettings2.Current.EnableHero && Player.Current.MainHero.IsInsideCity) {
			List<Troop> temp = new List<Troop>();
			temp.Add(new Troop() { Type = Player.Current.MainHero.HeroId, Level = Player.Current.MainHero.Level, Amount = 1 });
			temp.AddRange(myTroops);
			myTroops = temp.ToArray();
		}

		_myTroopEntries = new List<TroopItemControl>();
		// The height starts at a base of 170 and grows by 180 per unit of the layout helper's
		// return value, so a return of 2 gives 530.
		_mySprite.height = 170 + 180 * ArmyTroopDialog.LayoutTroopSlots(entryParent, _myTroopEntries, myTroops, arrangement);
		for (int i = 0; i < _myTroopEntries.Count; i++)
		{
			_myTroopEntries[i].AddClickListener(OnMyTroopTouched);
		}

		// The enemy section is built only when the enemy has units, so _enemyTroopEntries stays
		// null otherwise. It sits 30 below the current sprite height and adds 100 plus 180 per
		// returned unit.
		if (Troop.CalculateUnitCount(enemyTroops) > 0)
		{
			var enemy = ResourceHelper.AddResourceChild(Constant.Prefabs.GenericPlaceHolder, _mySprite.gameObject);
			enemy.transform.localPosition = new Vector3(0, -30 - _mySprite.height, 0);
			enemy.GetChild<UILabel>("label_title").text = enemyFormationNameLocKey;
			_enemyTroopEntries = new List<TroopItemControl>();
			_mySprite.height += 180 * ArmyTroopDialog.LayoutTroopSlots(enemy, _enemyTroopEntries, enemyTroops, arrangement) + 100;
			for (int i = 0; i < _enemyTroopEntries.Count; i++)
			{
				_enemyTroopEntries[i].AddClickListener(OnEnemyTroopTouched);
				_enemyTroopEntries[i].Selected = true;
			}
		}
		// Places the dialog 220 plus the final sprite height above the bottom of the manual screen
		// size, so taller contents move it higher; anchors are reset afterwards to match the new
		// position.
		DialogObject.transform.localPosition = new Vector3(0, AppEnvironment.GetManualScreenSize().y / -2 + 120 + 100 + _mySprite.height, DialogObject.transform.localPosition.z);

		WidgetLayoutHelper.ResetAnchors(DialogObject);
	}

	private void OnMyTroopTouched(object sender, EventArgs e)
	{
		var entry = sender as TroopItemControl;
		if (entry != null)
		{
			if (entry.Troop != null)
			{
				// Empty troops and the hero entry open nothing.
				if (entry.Troop.Amount > 0 && entry.Troop.Type != Player.Current.MainHero.HeroId)
				{
					// Touching a different troop closes the current popup first, so only one popup
					// exists at a time.
					if (_last_touch != null && _last_touch.GetTroop() != entry.Troop)
					{
						ResourceHelper.DestroyAndClear(ref _last_touch);
					}
					if (_last_touch == null)
					{
						// The entry's screen position divided by the manual scale gives the centre
						// of a 120 by 120 popup rect, starting at x-60, y-60.
						var result = UICamera.currentCamera.WorldToScreenPoint(entry.UIObject.transform.position) / AppEnvironment.GetManualScale();
						_last_touch = TroopAmountDialog.CreateTroopDialog(new Rect(result.x - 60, result.y - 60, 120, 120), TroopAmountDialog.SliderPlacement.SLIDER_TOP, entry.Troop);
						_last_touch.AddAmountChangedHandler(new EventHandler(OnValueChanged));
						_last_touch.OnDialogClosed += new OnDialogClosedHandler(OnFormationTouchDismissed);
					}
					else
					{
						// A further touch on the same troop raises the popup's amount instead of
						// reopening it; the press hold time decides the step.
						var press = entry.UIObject.GetComponent<PressAndHold>();
						if (press.TimeElapsed > 1)// whenever user keep the finger longer than 1s, +10
						{
							_last_touch.SetSelectedAmount(_last_touch.GetSelectedAmount() + 10);
						}
						else // if press and release the finger in 1s
						{
							_last_touch.SetSelectedAmount(_last_touch.GetSelectedAmount() + 1);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Follows the same flow as OnMyTroopTouched but without the hero check, and uses the same
	/// popup field, so opening a popup here closes one opened from the player's list.
	/// </summary>
	private void OnEnemyTroopTouched(object sender, EventArgs e)
	{
		var entry = sender as TroopItemControl;
		if (entry != null)
		{
			if (entry.Troop != null)
			{
				if (entry.Troop.Amount > 0)
				{
					if (_last_touch != null && _last_touch.GetTroop() != entry.Troop)
					{
						ResourceHelper.DestroyAndClear(ref _last_touch);
					}
					if (_last_touch == null)
					{
						var result = UICamera.currentCamera.WorldToScreenPoint(entry.UIObject.transform.position) / AppEnvironment.GetManualScale();
						_last_touch = TroopAmountDialog.CreateTroopDialog(new Rect(result.x - 60, result.y - 60, 120, 120), TroopAmountDialog.SliderPlacement.SLIDER_TOP, entry.Troop);
						_last_touch.AddAmountChangedHandler(new EventHandler(OnValueChanged));
						_last_touch.OnDialogClosed += new OnDialogClosedHandler(OnFormationTouchDismissed);
					}
					else
					{
						var press = entry.UIObject.GetComponent<PressAndHold>();
						if (press.TimeElapsed > 1)// whenever user keep the finger longer than 1s, +10
						{
							_last_touch.SetSelectedAmount(_last_touch.GetSelectedAmount() + 10);
						}
						else // if press and release the finger in 1s
						{
							_last_touch.SetSelectedAmount(_last_touch.GetSelectedAmount() + 1);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// A confirmed amount dismisses that many of the touched troop, from the wounded list when it
	/// is a wounded troop.
	/// </summary>
	private void OnValueChanged(object sender, EventArgs e)
	{
		var amount = (TroopAmountDialog)sender;
		// A new troop with the popup's type and level carries the selected amount, so the popup's
		// own troop object is not passed on.
		var troop = new Troop() { Type = amount.GetTroop().Type, Level = amount.GetTroop().Level, Amount = amount.GetSelectedAmount() };
		// The popup's own troop object decides whether the dismissal goes to the wounded list or
		// the regular one.
		if (_page.woundedTroops.Contains(amount.GetTroop()))
			_page.DismissWoundedTroop(troop);
		else
			_page.DismissTroop(troop);
	}

	/// <summary>
	/// The popup closed itself, so the next touch opens a new one.
	/// </summary>
	private void OnFormationTouchDismissed(UIDialog dialog)
	{
		// A close event from a popup that was already replaced does not clear the newer popup.
		if (_last_touch == dialog)
		{
			_last_touch = null;
		}
	}

	protected override void _DestroyDialog()
	{
		// The popup is destroyed first, then each entry list is disposed; the enemy list is
		// null-checked because it exists only when the enemy had units.
		ResourceHelper.DestroyAndClear(ref _last_touch);

		if (_myTroopEntries != null)
		{
			for (int i = 0; i < _myTroopEntries.Count; i++)
			{
				_myTroopEntries[i].Dispose();
			}
			_myTroopEntries.Clear();
		}

		if (_enemyTroopEntries != null)
		{
			for (int i = 0; i < _enemyTroopEntries.Count; i++)
			{
				_enemyTroopEntries[i].Dispose();
			}
			_enemyTroopEntries.Clear();
		}
		base._DestroyDialog();
	}

	public static TroopSelectionDialog OpenDialog(CityBase iPage, string myFormationNameLocKey, Troop[] myTroops,
		string enemyFormationNameLocKey, Troop[] enemyTroops, ITileProvider arrangement, int lightDismissLayer)
	{
		// The arguments after the prefab name follow the parameter order of _InitializeDialog.
		return CreateDialog<TroopSelectionDialog>(GameViewHelper.GetRootObject(), Constant.Prefabs.ArmyFormationDetails,
			iPage, myFormationNameLocKey, myTroops, enemyFormationNameLocKey, enemyTroops, arrangement, lightDismissLayer);
	}
}

public sealed class ConfirmDialog : UIDialog
{
	public ConfirmDialog() { }

	protected void _InitializeDialog(string title, string message, string dialogId, System.Action callback)
	{
		_backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
		_position = DefaultPosition.Upper;

		GetChildComponent<UILabel>("label_title").text = title;
		GetChildComponent<UILabel>("label_message").text = message;
		// Yes
		var yesButt = DialogObject.GetChild("table_choices", "buttons_custom").GetEventListener();
		// Yes stores 1 under dialogId before running the callback, so later HasBeenShown calls
		// return true.
		yesButt.onClick = (v) => {
			CloseDialog();
			UnityEngine.PlayerPrefs.SetInt(dialogId, 1);
			callback();
		};
		// No
		var noButt = DialogObject.GetChild("table_choices", "button_cancel").GetEventListener();
		// No stores nothing, so ShowOnce will show the prompt again next time; the callback still
		// runs.
		noButt.onClick = (v) => {
			CloseDialog();
			callback();
		};
	}

	public static bool HasBeenShown(string dialogId)
	{
		// A missing key reads as 0, so a prompt never answered yes counts as not shown.
		return UnityEngine.PlayerPrefs.GetInt(dialogId, 0) != 0;
	}

	public static void ShowOnce(string title, string message, string dialogId, Action callback)
	{
		// Once the prompt has been answered yes, the callback runs at once with no dialog, so
		// callers get the same continuation either way.
		if (!HasBeenShown(dialogId)) {
			CreateDialog<ConfirmDialog>(GameViewHelper.GetRootObject(), "new_version_available", title, message, dialogId, callback);
		} else {
			callback();
		}
	}
}
