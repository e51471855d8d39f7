/*
 * View for one shop offer, built from the sku-package prefab and holding that offer. Most methods
 * find child labels and sprites under UIObject by path and return or toggle them. RefreshTimeLimit
 * shows a countdown while the offer is time-limited and not yet expired, and it writes a day count
 * for subscriptions. _DisposeInternal releases the item list and data before the base class cleans
 * up.
 */
using System;

using UnityEngine;

using Mineria.Data;
using Mineria.GUI;

using SH.Model;

/// <summary>
/// Several accessors are aliases: GetCash returns the note label, GetCashIcon the badge sprite and
/// GetCashText2 the remaining label, while ShowCash toggles the four-child panel.
/// </summary>
public sealed class ShopItemView : PrefabLabelControl, SectionBreakControl {

	VirtualizedListView _itemList;
	ObservableList<Item> _data;

	ShopOffer hunterPass;
	public string SubtitleText;
	public string ProductId;

	public ShopItemView(GameObject parent, ShopOffer offer) : base(@"sku-package", parent) {
		hunterPass = offer;
	}

	/// <summary>
	/// Subscriptions take the full row.
	/// </summary>
	public bool AdditionalWidth() {
		return HasSubscription;
	}

	public void SetName(string text) {
		GetTitleLabel().text = text;
	}

	public void SetDescription(string icon) {
		// The argument goes to SetPrefab, not to a label.
		SetPrefab(icon);
	}

	public UILabel GetCash() {
		return GetNoteLabel();
	}

	public UISprite GetCashIcon() {
		return GetBadgeSprite();
	}

	public UILabel GetCashText() {
		return UIObject.GetChild<UILabel>(@"Cash_text");
	}

	public UILabel GetCashText2() {
		return GetRemainingLabel();
	}

	public UISprite GetCashBackground() {
		return UIObject.GetChild<UISprite>(@"Gem_bg");
	}

	public void ShowCash(bool value) {
		SetPanelVisible(value);
	}

	public void ShowCornerDecoration(bool value) {
		UIObject.GetChild(@"Corner").SetActive(value);
	}

	#region properties

	public bool HasSubscription {
		get {
			// A null offer gives false, and so does an offer whose GroupId is 0.
			return GetSubscription() != null && GetSubscription().GroupId != 0;
		}
	}

	public void OnToggle() {
		if (_itemList != null) {
			UIWidget bg = this.UIObject.GetComponent<UIWidget>();
			// Does nothing until _itemList is set. Integer halving applies, so a height of 1201
			// gives 600 - 490 = 110.
			_itemList.GetChild(StringTable.igx(-474624897)).transform.localPosition = new Vector3(0, (bg.height/2) - 490 , 0);
		}
	}

	public void RefreshTimeLimit() {
		// A missing child makes this method a no-op.
		var pass = UIObject.GetChild(StringTable.igx(-474635519));
		
		if (pass != null) {
			// An expiry equal to the server's current time still counts as active and shows a zero
			// duration. Any other case hides the child.
			if (this.hunterPass.IsTimeLimit && this.hunterPass.ExpireTime >= ServerClock.GetServerNow()) {
				pass.SetActive(true);
				var timer = pass.GetChild<UILabel>(StringTable.igx(-474622543));
				if(timer != null) {
					timer.text = TextHelper.FormatDuration(this.hunterPass.ExpireTime - ServerClock.GetServerNow());
				}
				if(this.hunterPass.IsSubscription && this.GetRemainingLabel() != null) {
					// Whole days left are truncated. For example, Sequence 30 with 5.7 days left
					// shows 30 - 5 = 25.
					this.GetRemainingLabel().text = Localization.Format(StringTable.igx(-474634994), this.hunterPass.Sequence - (int)(this.hunterPass.ExpireTime - ServerClock.GetServerNow()).TotalDays);
				}
			}
			else {
				UIObject.GetChild(StringTable.igx(-474635519)).SetActive(false);
			}
		}
	}
	public ShopOffer GetSubscription() {
		return hunterPass;
	}
	public bool IsPanelActive() {
		return UIObject.GetChild(StringTable.igx(-474634770)).activeSelf;
	}

	public void SetPanelVisible(bool value) {
		// The four children are toggled together; IsPanelActive reads only the second one.
		UIObject.GetChild(StringTable.igx(-474634759)).SetActive(value);
		UIObject.GetChild(StringTable.igx(-474634770)).SetActive(value);
		UIObject.GetChild(StringTable.igx(-474634808)).SetActive(value);
		UIObject.GetChild(StringTable.igx(-474634789)).SetActive(value);
	}

	public bool IsTimerVisible() {
		return UIObject.GetChild(StringTable.igx(-474631756)).activeSelf;
	}

	public void SetTimerVisible(bool value) {
		UIObject.GetChild(StringTable.igx(-474631756)).SetActive(value);
	}

	public UILabel GetTitleLabel() {
		// The title, icon, price and duration all sit under the same child that SetTimerVisible
		// toggles, so hiding the timer hides them too.
		return UIObject.GetChild<UILabel>(new object[] { StringTable.igx(-474631756), StringTable.igx(-474635657) });
	}

	public UISprite GetIconSprite() {
		return UIObject.GetChild<UISprite>(new object[] { StringTable.igx(-474631756), StringTable.igx(-474635681) });
	}

	public UILabel GetPriceLabel() {
		return UIObject.GetChild<UILabel>(new object[] { StringTable.igx(-474631756), StringTable.igx(-474634838) });
	}

	public UILabel GetDurationLabel() {
		return UIObject.GetChild<UILabel>(new object[] { StringTable.igx(-474631756), StringTable.igx(-474634847) });
	}

	public UILabel GetNoteLabel() {
		return UIObject.GetChild<UILabel>(new object[] { StringTable.igx(-474622701), StringTable.igx(-474635322) });
	}

	public UISprite GetBadgeSprite() {
		return UIObject.GetChild<UISprite>(new object[] { StringTable.igx(-474622701), StringTable.igx(-474634819) });
	}

	public UILabel GetRemainingLabel() {
		// The path starts with the same name that GetIconSprite uses as its second part.
		return UIObject.GetChild<UILabel>(new object[] { StringTable.igx(-474635681), StringTable.igx(-474634867) });
	}

	#endregion

	protected override void _DisposeInternal() {
        // The list and data are released before base disposal runs.
        ResourceHelper.DestroyAndClear(ref _itemList);
        ResourceHelper.DestroyAndClear(ref _data);
        base._DisposeInternal();
    }

	#region private method

	static int Comparer(Item a, Item b) {
		// Items are ordered by Index, and ties are broken by Type.
		if (a.Index != b.Index) {
			return a.Index.CompareTo(b.Index);
		}
		return a.Type.CompareTo(b.Type);
	}
	#endregion
}
