/*
 * Slot control that displays an item either from bare ItemData (SetInfo) or from a player-owned
 * Item (SetItem), which also carries an amount and an expiry. Refresh rewrites every label from
 * the current data and runs again whenever the player's item list raises PropertyChanged. It reads
 * the price-label, hide-amount and display-mode flags at the time it runs, so set those before
 * SetInfo or SetItem, or the change shows only on the next refresh. Expirable items register a
 * per-second UpdateManager callback. OnUpdate counts that item down, then grays the slot and stops
 * ticking once it runs out.
 */
using Mineria.GUI;
using Mineria.Utils;
using SH.Model;
using System.ComponentModel;
using UnityEngine;

public class ItemSlotControl : PrefabLabelControl, IUpdatable
{
	private SH.Model.Item _item;
	private ItemSlotView _slotView;
	private BadgeCounter _badge;
	private bool _showPriceLabel;
	private bool _hideAmount;
	private PrefabLabelControl.BadgeSourceData _displayMode;
	
	public ItemSlotControl(GameObject a) : base(Local.Panel, a)
	{
		_slotView = new ItemSlotView(UIObject.GetChild<UIPrefabLoader>(Local.Image), UIObject.GetChild<UILabel>(Local.Image, Local.Quantity), null);
		_badge = new BadgeCounter(UIObject.GetChild(Local.Cooldown));
		// The subscription on the shared item list keeps this control referenced and called until
		// _DisposeInternal removes it.
		Player.Current.itemList.PropertyChanged += new PropertyChangedEventHandler(OnItemListChanged);
	}
	
	public bool GetShowPriceLabel()
	{
		return _showPriceLabel;
	}

	public void SetShowPriceLabel(bool a)
	{
		_showPriceLabel = a;
	}

	public bool GetHideAmount()
	{
		return _hideAmount;
	}

	public void SetHideAmount(bool a)
	{
		_hideAmount = a;
	}

	protected override void _DisposeInternal()
	{
		// Removes the per-second callback that SetItem registers for expirable items.
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
		Player.Current.itemList.PropertyChanged -= new PropertyChangedEventHandler(OnItemListChanged);
		ResourceHelper.DestroyAndClear<BadgeCounter>(ref _badge);
		base._DisposeInternal();
	}

	private void OnItemListChanged(object a, PropertyChangedEventArgs b)
	{
		Refresh();
	}
	
	public ItemData GetInfo()
	{
		return _slotView.GetItem();
	}

	public void SetInfo(ItemData a)
	{
		_slotView.SetItem(a);
		Refresh();
	}

	public SH.Model.Item GetItem()
	{
		return _item;
	}

	public void SetItem(SH.Model.Item a)
	{
		// Clears the countdown label, the grayscale and any registered tick left over from the
		// previous item, so that switching to a non-expirable item or to null leaves no timer
		// running.
		ResetExpiry();
		_item = a;
		if (_item != null)
		{
			if (_item.IsExpirable)
			{
				UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
			}
			// SetInfo calls Refresh, which ends with OnUpdate, so the remaining time is shown at
			// once and not only after the first tick.
			SetInfo(_item.Info);
		}
		else
		{
			SetInfo((ItemData)null);
		}
	}

	/// <summary>
	/// Null and non-expirable items never count as expired; an expirable item counts as expired
	/// once RemainingTime is zero or less.
	/// </summary>
	public bool IsExpired()
	{
		return _item != null && _item.IsExpirable && _item.RemainingTime <= 0f;
	}

	public PrefabLabelControl.BadgeSourceData GetDisplayMode()
	{
		return _displayMode;
	}

	public void SetDisplayMode(PrefabLabelControl.BadgeSourceData a)
	{
		_displayMode = a;
	}

	private void Refresh()
	{
		// When no ItemData is set, nothing is touched and the labels keep whatever they showed
		// before.
		if (GetInfo() != null)
		{
			ItemEffect levelEffect = GetInfo().FindAttribute(9);
			if (levelEffect != null)
			{
				// The value of attribute 9 is shown as a compact duration; the label is blanked
				// when the attribute is absent.
				this.UIObject.GetChild<UILabel>(Local.Level).text = TextHelper.FormatSecondsAs((float)levelEffect.Value, TextHelper.DurationFormat.Compact);
			}
			else
			{
				this.UIObject.GetChild<UILabel>(Local.Level).text = string.Empty;
			}
			UILabel buttonLabel;
			// The count defaults to how many of this item type the player holds. A bound Item
			// replaces it with its own Amount, even when that Amount is zero.
			int count = Player.Current.CountItems(GetInfo().ItemType);
			if (_item != null)
			{
				count = _item.Amount;
			}
			if (count == 0 || GetHideAmount())
			{
				this.UIObject.GetChild(Local.Quantity).SetActive(false);
			}
			else
			{
				UILabel child = this.UIObject.GetChild<UILabel>(Local.Quantity);
				child.gameObject.SetActive(true);
				child.text = TextHelper.FormatLocalized("X {0}", new object[]
				{
					count
				});
			}
			buttonLabel = this.UIObject.GetChild<UILabel>(Local.Button, Local.ButtonText);
			// Availability text replaces the price only when all three conditions hold. The label
			// is then centered because the price icon is hidden, and it is gray when the item is
			// not usable.
			if (GetShowPriceLabel() && !GetHideAmount() && count > 0)
			{
				buttonLabel.text = Localization.Get("ui_item_cooldown_available");
				buttonLabel.color = ((!GetInfo().IsUsable) ? (Color)new Color32(99, 99, 99, 255) : Color.white);
				buttonLabel.transform.localPosition = Vector3.zero;
				this.UIObject.GetChild(Local.Button, Local.Image).SetActive(false);
			}
			else
			{
				// The price is formatted with digit grouping, for example 12345 becomes "12,345"
				// where the culture uses a comma. The label sits 30 units to the right while the
				// icon image is shown.
				buttonLabel.text = GetInfo().Price.ToString("#,##0");
				buttonLabel.color = Color.white;
				buttonLabel.transform.localPosition = new Vector3(30f, 0f, 0f);
				this.UIObject.GetChild(Local.Button, Local.Image).SetActive(true);
			}
			this.UIObject.GetChild(Local.Description).SetActive(true);
			ItemEffect descriptionEffect = GetInfo().FindAttribute(12);
			if (descriptionEffect != null)
			{
				string text = Localization.Get(descriptionEffect.Text);
				// For buffs that have attribute 8, the localized text is a format string filled
				// with attribute 15 divided by 1000, so 2500 is shown as 2.5. Either way, the text
				// is cut by LimitLengthTo(64).
				if (GetInfo().IsBuff && GetInfo().HasAttribute(8))
				{
					text = string.Format(text, (object)(GetInfo().GetAttributeValue(15) / 1000f));
				}
				this.UIObject.GetChild<UILabel>(Local.Description).text = text.LimitLengthTo(64);
			}
			else
			{
				// Attribute 14 is the fallback and formats itself against the item. If neither
				// attribute exists, the description object is hidden.
				descriptionEffect = GetInfo().FindAttribute(14);
				if (descriptionEffect != null)
				{
					this.UIObject.GetChild<UILabel>(Local.Description).text = descriptionEffect.Format(GetInfo()).LimitLengthTo(64);
				}
				else
				{
					this.UIObject.GetChild(Local.Description).SetActive(false);
				}
			}
			this.UIObject.GetChild(Local.TimerPanel).SetActive(true);
			ItemEffect timerEffect = GetInfo().FindAttribute(10);
			// The timer panel stays visible only when attribute 10 exists and is positive.
			if (timerEffect != null && timerEffect.Value > 0)
			{
				this.UIObject.GetChild<UILabel>(Local.TimerPanel, Local.Timer).text = TextHelper.FormatSecondsAs((float)timerEffect.Value, TextHelper.DurationFormat.Full);
			}
			else
			{
				this.UIObject.GetChild(Local.TimerPanel).SetActive(false);
			}
			switch (this.GetDisplayMode())
			{
				case PrefabLabelControl.BadgeSourceData.Inventory:
				{
					// In Inventory mode an expirable bound item always gets a zero badge. In Shop
					// mode only the Lock object changes, and in any other mode neither the badge
					// nor the lock is touched.
					if (_item != null && _item.IsExpirable)
					{
						this._badge.SetBadgeCount(0);
					}
					else
					{
						this._badge.SetBadgeCount(ResourceStock.Current.GetInventoryCount(GetInfo().ItemType, count));
					}
					break;
				}
				case PrefabLabelControl.BadgeSourceData.Shop:
				{
					this.UIObject.GetChild(Local.Lock).SetActive(GetInfo().IsShopItem && ResourceStock.Current.GetShopCount(GetInfo().ItemType) > 0);
					break;
				}
			}
			// Brings the expiry label up to date right after the rest of the refresh.
			OnUpdate();
		}
	}
	
	public void OnUpdate()
	{
		// The disposal check keeps a late tick from writing to UI objects that no longer exist.
		if (!IsDisposed && _item != null && _item.IsExpirable)
		{
			GameObject child = this.UIObject.GetChild(Local.RemainingTime);
			child.SetActive(true);
			if (_item.RemainingTime > 0f)
			{
				child.GetChild<UILabel>(Local.Label).text = TextHelper.FormatSeconds(_item.RemainingTime);
			}
			else
			{
				// Once time runs out the slot stays gray with this text and stops ticking, until
				// SetItem calls ResetExpiry.
				child.GetChild<UILabel>(Local.Label).text = Localization.Get("ui_disappear_item");
				this.UIObject.Grayscale(true);
				UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
			}
		}
	}
	
	private void ResetExpiry()
	{
		// After disposal the UI is left alone, but the callback is still unregistered.
		if (!IsDisposed)
		{
			this.UIObject.GetChild(Local.RemainingTime).SetActive(false);
			this.UIObject.Grayscale(false);
		}
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
	}
}
