/*
 * Keeps client data and several UI pieces in step with the server. A profile sync request hands
 * its response to one static handler, which copies each non-null section into a global Current
 * slot and reacts when a continent's details change. Static helpers grow and read per-index int
 * and DateTime timer arrays. An inventory item panel draws an item and, for expirable items, ticks
 * a countdown each second through UpdateManager. A language panel switches the language and
 * returns to splash, a factory builds virtualized list rows, and a web view dialog sizes a side
 * panel and loads its page on a later update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mineria.Network;
using Mineria.GUI;
using Mineria.Utils;
using SH.Model;
using UnityEngine;
using UpdateStage = Mineria.Utils.UpdateManager.UpdateStage;

/// <summary>
/// Request with code 705 whose response carries many optional data sections; the request object
/// applies none of them itself, all of that happens in the static OnResponse.
/// </summary>
public sealed class ProfileSyncRequest : ServerRequest<SettingsRequest, FullSyncResponse>
{
    /// <summary>
    /// Shared by every instance, so all requests register the same delegate instead of each
    /// allocating its own.
    /// </summary>
    private static ServerRequest<SettingsRequest, FullSyncResponse>.ResponseCallback responseHandler;
    /// <summary>
    /// Errors are not shown to the player for this request; the one static deferred handler takes
    /// successes and failures alike.
    /// </summary>
    public ProfileSyncRequest() : base((ushort)705, StringTable.igx(-474692594))
    {
        base.SetShowErrors(false);
        if (responseHandler == null)
        {
            responseHandler = new ServerRequest<SettingsRequest, FullSyncResponse>.ResponseCallback(OnResponse);
        }
        base.SetDeferredHandler(responseHandler);
    }

/// <summary>
/// Returns without changing anything when the response is null or carries an Error, so a failed
/// sync keeps all earlier Current data. Otherwise each section is applied on its own: a null
/// section means keep the existing value, not clear it.
/// </summary>
private static void OnResponse(FullSyncResponse response, ManagedSocket socket)
{
    if (response != null)
    {
        if (response.Error == null)
        {
            if (response.Events != null)
            {
                InventoryData.Current = response.Events;
                // The broadcast fires only after InventoryData.Current has been replaced, so
                // listeners that read it see the new value.
                NGUITools.Broadcast(StringTable.igx(-474635095));
            }
            if (response.GameState != null)
            {
                GameSettings2.Current = response.GameState;
            }
            if (response.Mail != null)
            {
                ItemCatalog.Current = response.Mail;
            }
            if (response.Friends != null)
            {
                ShopOffers.Current = response.Friends;
            }
            if (response.Market != null)
            {
                SymbolTable.Current = response.Market;
            }
            if (response.Settings != null)
            {
                BlogInfo.Current = response.Settings;
                // The unread refresh runs only when the Settings section arrived, and only after
                // BlogInfo.Current already holds the new value.
                Player.Current.RefreshUnreadBlogs();
            }
            if (response.Items != null)
            {
                CatalogData.Current = response.Items;
            }
            if (response.Troops != null)
            {
                FormationTable.Current = response.Troops;
            }
            if (response.Map != null)
            {
                LevelTable2.Current = response.Map;
            }
            if (response.Stats != null)
            {
                UnitLayoutData.Current = response.Stats;
            }
            if (response.Chat != null)
            {
                EventRewardSet.Current = response.Chat;
            }
            if (response.Tutorial != null)
            {
                ServerConfig.Current = response.Tutorial;
            }
            if (response.Rewards != null)
            {
                TextTable.Current = response.Rewards;
            }
            if (response.Vip != null)
            {
                DataCatalog.Current = response.Vip;
            }
            if (response.Season != null)
            {
                LevelTable.Current = response.Season;
            }
            if (response.Notice != null)
            {
                ItemGrid.Current = response.Notice;
            }
            // The Reconnect section targets one continent, found by its jor value; if no continent
            // matches, the whole section is ignored.
            if (response.Reconnect != null)
            {
                Continent worldThing = WorldMap.Current.FindContinent(response.Reconnect.jor);
                if (worldThing != null)
                {
                    if (response.Reconnect.jpm != null)
                    {
                        // A dialog is shown when jpm is new or its coordinates differ. For
                        // example, a stored (10,20) and an incoming (10,21) show the dialog with
                        // the formatted pair, while identical coordinates show nothing.
                        if (worldThing.Details.jpm == null || worldThing.Details.jpm.X != response.Reconnect.jpm.X || worldThing.Details.jpm.Y != response.Reconnect.jpm.Y)
                        {
                            MessageDialog2.ShowWithQuaternaryPanel(Localization.Format(StringTable.igx(-474692587), new object[]
                            {
                                string.Format(StringTable.igx(-474692362), response.Reconnect.jpm.X, response.Reconnect.jpm.Y)
                            }));
                        }
                    }
                    if (response.Reconnect.jpn != null)
                    {
                        // Same rule for jpn, compared by the NameWithGuild string; a null stored
                        // jpn counts as a change.
                        if (worldThing.Details.jpn == null || worldThing.Details.jpn.NameWithGuild != response.Reconnect.jpn.NameWithGuild)
                        {
                            MessageDialog2.ShowWithQuaternaryPanel(Localization.Format(StringTable.igx(-474692416), new object[]
                            {
                                response.Reconnect.jpn.NameWithGuild
                            }));
                        }
                    }
                    // Details are replaced only after both comparisons, because those checks read
                    // the old values in worldThing.Details.
                    worldThing.Details = response.Reconnect;
                    // Auto-scroll is turned off on every applied Reconnect, whether or not a
                    // dialog appeared.
                    SH.Scene.MainScene.SetMapAutoScroll(false);
                    // The teleport check runs only when the player's own continent is the one just
                    // updated.
                    if (Player.Current != null && Player.Current.Continent.Id == worldThing.Id)
                    {
                        Player.Current.CheckCrossKingdomTeleport();
                    }
                }
            }
        }
    }
}
}
/// <summary>
/// Response whose only payload is an item array serialized under key "A".
/// </summary>
public sealed class ItemsResponse : Mineria.Network.BaseResponse
{
	[StringKey("A")]
	public ItemRecord[] Items;

	public ItemsResponse()
	{
	}
}
/// <summary>
/// Stateless helpers for per-index int and DateTime arrays. Each method accepts a null or short
/// array and treats missing slots as 0 or DateTime.MinValue, the unset marker.
/// </summary>
public sealed class TimeSeriesHelper
{
	/// <summary>
	/// Builds a new array of exactly length elements: it copies the overlapping prefix, zero-fills
	/// the rest, then writes value if index fits. For example, {5,6} with length 4, index 3 and
	/// value 9 gives {5,6,0,9}. With length 1 the result is {5} and the write is skipped. index
	/// must not be negative.
	/// </summary>
	public static int[] ResizeIntArray(int[] values, int length, int index, int value)
	{
		int[] array = new int[length];
		for (int i = 0; i < array.Length; i++)
		{
			if (values != null && i < values.Length)
			{
				array[i] = values[i];
			}
			else
			{
				array[i] = 0;
			}
		}
		if (index < array.Length)
		{
			array[index] = value;
		}
		return array;
	}

	/// <summary>
	/// Yields 0 for a null array or an index past the end.
	/// </summary>
	public static int GetIntAt(int[] values, int index)
	{
		int num = 0;
		if (values != null && index < values.Length)
		{
			num = values[index];
		}
		return num;
	}

	/// <summary>
	/// Copies into a new array of the requested length, padding with DateTime.MinValue; a longer
	/// input is truncated.
	/// </summary>
	public static DateTime[] ResizeDateTimeArray(DateTime[] values, int length)
	{
		DateTime[] array = new DateTime[length];
		for (int i = 0; i < array.Length; i++)
		{
			if (values != null && i < values.Length)
			{
				array[i] = values[i];
			}
			else
			{
				array[i] = DateTime.MinValue;
			}
		}
		return array;
	}

	/// <summary>
	/// Extends a timer by first lifting the slot to now if it lies in the past, then adding
	/// seconds. A slot at now-100s plus 60 becomes now+60s, not now-40s. A slot at now+30s becomes
	/// now+90s. An unset MinValue slot is also treated as now.
	/// </summary>
	public static DateTime[] AddSecondsAt(DateTime[] values, int index, int length, int seconds, DateTime now)
	{
		DateTime[] array = TimeSeriesHelper.ResizeDateTimeArray(values, length);
		if (index < array.Length)
		{
			DateTime dateTime = array[index];
			if (dateTime < now)
			{
				dateTime = now;
			}
			array[index] = dateTime.AddSeconds((double)seconds);
		}
		return array;
	}

	/// <summary>
	/// Writes into a resized copy; when index is out of range, the resized copy comes back
	/// unchanged.
	/// </summary>
	public static DateTime[] SetDateTimeAt(DateTime[] values, int index, int length, DateTime value)
	{
		DateTime[] array = TimeSeriesHelper.ResizeDateTimeArray(values, length);
		if (index < array.Length)
		{
			array[index] = value;
		}
		return array;
	}

	/// <summary>
	/// Resizes to length before reading. An index past the end of values but below length therefore
	/// reads the MinValue padding, and an index at or beyond length also yields MinValue.
	/// </summary>
	public static DateTime GetDateTimeAt(DateTime[] values, int index, int length)
	{
		DateTime minValue = DateTime.MinValue;
		DateTime[] array = TimeSeriesHelper.ResizeDateTimeArray(values, length);
		if (index < array.Length)
		{
			minValue = array[index];
		}
		return minValue;
	}

	/// <summary>
	/// Years since 1970, clamped at 0. A MinValue slot (year 1) or an out-of-range index gives 0; a
	/// date in 1975 gives 5.
	/// </summary>
	public static int GetYearsSince1970(DateTime[] values, int index)
	{
		int result = 0;
		if (values != null && 0 <= index && index < values.Length)
		{
			result = Math.Max(0, values[index].Year - 1970);
		}
		return result;
	}

	/// <summary>
	/// Strictly later only, so an equal time gives false, as does a null array or an index out of
	/// range.
	/// </summary>
	public static bool IsAfter(DateTime[] values, int index, DateTime time)
	{
		bool result = false;
		if (values != null && 0 <= index && index < values.Length)
		{
			result = (values[index] > time);
		}
		return result;
	}

	/// <summary>
	/// Remaining time, never negative. It is zero when the slot is missing, unset or not in the
	/// future; a slot at now+90s gives 90 seconds.
	/// </summary>
	public static TimeSpan GetTimeUntil(DateTime[] values, int index, DateTime now)
	{
		TimeSpan result = TimeSpan.FromSeconds(0.0);
		if (values != null && 0 <= index && index < values.Length && values[index] > now)
		{
			result = values[index] - now;
		}
		return result;
	}
}
/// <summary>
/// One list entry for an item type, or for an owned item, showing its name, effect text, price or
/// use label, count, badge and expiry countdown. It redraws on every change to the player's item
/// list.
/// </summary>
public class InventoryItemPanel : PrefabLabelControl, IUpdatable
{
	private Item item;

	/// <summary>
	/// Holds the ItemData on display; GetInfo reads it back from here.
	/// </summary>
	private ItemSlotView slotView;

	private BadgeCounter badgeCounter;

	/// <summary>
	/// Only Refresh reads this and countHidden. Their setters do not redraw, so the change appears
	/// only at the next refresh.
	/// </summary>
	private bool selected;

	private bool countHidden;

	/// <summary>
	/// Picks which badge Refresh draws; the constructor sets Shop.
	/// </summary>
	private BadgeSourceData displayMode;

	public InventoryItemPanel(GameObject root)
		: base(StringTable.igx(-474635384), root)
	{
		slotView = new ItemSlotView(base.UIObject.GetChild<UIPrefabLoader>(StringTable.igx(-474635681)), base.UIObject.GetChild<UILabel>(StringTable.igx(-474635681), StringTable.igx(-474635409)), base.UIObject.GetChild<UILabel>(StringTable.igx(-474635681), StringTable.igx(-474635369)));
		badgeCounter = new BadgeCounter(base.UIObject.GetChild(StringTable.igx(-474635757)));
		SetDisplayMode(BadgeSourceData.Shop);
		// The subscription lasts until _DisposeInternal removes it. Until then, every item-list
		// change calls Refresh on this panel.
		Player.Current.itemList.PropertyChanged += OnItemListChanged;
	}

	public bool GetSelected()
	{
		return selected;
	}

	public void SetSelected(bool value)
	{
		selected = value;
	}

	public bool GetCountHidden()
	{
		return countHidden;
	}

	public void SetCountHidden(bool value)
	{
		countHidden = value;
	}

	/// <summary>
	/// Removes the per-second tick and the item-list handler before base disposal, so neither
	/// callback reaches a disposed UI object.
	/// </summary>
	protected override void _DisposeInternal()
	{
		UpdateManager.UnregisterCallback(this, UpdateStage.Second);
		Player.Current.itemList.PropertyChanged -= OnItemListChanged;
		ResourceHelper.DestroyAndClear(ref badgeCounter);
		base._DisposeInternal();
	}

	private void OnItemListChanged(object sender, PropertyChangedEventArgs e)
	{
		Refresh();
	}

	public ItemData GetInfo()
	{
		return slotView.GetItem();
	}

	public void SetInfo(ItemData info)
	{
		slotView.SetItem(info);
		Refresh();
	}

	public Item GetItem()
	{
		return item;
	}

	/// <summary>
	/// Clears earlier countdown state first, so moving from an expirable item to a plain one leaves
	/// no tick registered and no grayscale. The tick is registered only for expirable items.
	/// </summary>
	public void SetItem(Item value)
	{
		ResetExpiry();
		item = value;
		if (item != null)
		{
			if (item.IsExpirable)
			{
				UpdateManager.RegisterCallback(this, UpdateStage.Second);
			}
			SetInfo(item.Info);
		}
		else
		{
			SetInfo((ItemData)null);
		}
	}

	/// <summary>
	/// False when no item is set or the item does not expire.
	/// </summary>
	public bool IsItemExpired()
	{
		return item != null && item.IsExpirable && item.RemainingTime <= 0f;
	}

	public BadgeSourceData GetDisplayMode()
	{
		return displayMode;
	}

	public void SetDisplayMode(BadgeSourceData value)
	{
		displayMode = value;
	}

	/// <summary>
	/// Does nothing until ItemData is set. Effect attribute 13 is preferred, with 14 as the
	/// fallback, and the description is cut to 48 characters.
	/// </summary>
	private void Refresh()
	{
		if (GetInfo() == null)
		{
			return;
		}
		SetLabelText(GetInfo().Name);
		ItemEffect effect = GetInfo().FindAttribute(13);
		if (effect == null)
		{
			effect = GetInfo().FindAttribute(14);
		}
		UILabel descriptionLabel = base.UIObject.GetChild<UILabel>(StringTable.igx(-474635488));
		string description;
		if (effect != null)
		{
			description = MineriaExtensions.LimitLengthTo(effect.Format(GetInfo()), 48);
		}
		else
		{
			description = string.Empty;
		}
		descriptionLabel.text = description;
		// Starts from how many items of this type the player holds; an assigned item's own Amount
		// takes precedence.
		int num = Player.Current.CountItems(GetInfo().ItemType);
		if (item != null)
		{
			num = item.Amount;
		}
		UILabel priceLabel = base.UIObject.GetChild<UILabel>(StringTable.igx(-474622701), StringTable.igx(-474635918));
		// The use label replaces the price for non-shop items, or for a selected item whose count
		// is shown and is above zero. A selected shop item with num 3 shows the use label; with
		// num 0 it shows the price.
		if (!GetInfo().IsShopItem || (GetSelected() && !GetCountHidden() && num > 0))
		{
			priceLabel.text = Localization.Get(StringTable.igx(-474635437));
			Color color;
			if (GetInfo().IsUsable)
			{
				color = Color.white;
			}
			else
			{
				// Unusable items get grey text and usable ones white.
				color = new Color32((byte)99, (byte)99, (byte)99, byte.MaxValue);
			}
			priceLabel.color = color;
			priceLabel.transform.localPosition = Vector3.zero;
			base.UIObject.GetChild(StringTable.igx(-474622701), StringTable.igx(-474635681)).SetActive(false);
		}
		else
		{
			priceLabel.text = GetInfo().Price.ToString(StringTable.igx(-474631807));
			priceLabel.color = Color.white;
			// In the price branch the text shifts 30 units right and the sibling child is shown.
			// The use-label branch centres the text and hides that child.
			priceLabel.transform.localPosition = new Vector3(30f, 0f, 0f);
			base.UIObject.GetChild(StringTable.igx(-474622701), StringTable.igx(-474635681)).SetActive(true);
		}
		// Anchors are reset only after both the position and the child's visibility have changed.
		WidgetLayoutHelper.ResetAnchors(base.UIObject.GetChild(StringTable.igx(-474622701)));
		// The count label is hidden when the count is zero or hiding was requested.
		if (num == 0 || GetCountHidden())
		{
			base.UIObject.GetChild(StringTable.igx(-474635398)).SetActive(false);
		}
		else
		{
			UILabel countLabel = base.UIObject.GetChild<UILabel>(StringTable.igx(-474635398));
			countLabel.gameObject.SetActive(true);
			countLabel.text = TextHelper.FormatLocalized(StringTable.igx(-474635402), new object[1]
			{
				num
			});
		}
		// Inventory mode sets a numeric badge, which is zero for expirable items. Shop mode only
		// toggles a child, visible for a shop item with a positive shop count. Any other mode
		// draws no badge.
		switch (GetDisplayMode())
		{
			case BadgeSourceData.Inventory:
				if (item != null && item.IsExpirable)
				{
					badgeCounter.SetBadgeCount(0);
				}
				else
				{
					badgeCounter.SetBadgeCount(ResourceStock.Current.GetInventoryCount(GetInfo().ItemType, num));
				}
				break;
			case BadgeSourceData.Shop:
				base.UIObject.GetChild(StringTable.igx(-474635804)).SetActive(GetInfo().IsShopItem && ResourceStock.Current.GetShopCount(GetInfo().ItemType) > 0);
				break;
		}
		// Called directly so the expiry display is correct at once, without waiting for the next
		// tick.
		OnUpdate();
	}

	/// <summary>
	/// Runs as the per-second tick and at the end of Refresh. It shows the countdown while time
	/// remains; at zero it shows the expired text, grays the panel and unregisters, so ticking
	/// stops at expiry.
	/// </summary>
	public void OnUpdate()
	{
		if (!base.IsDisposed && item != null && item.IsExpirable)
		{
			GameObject child = base.UIObject.GetChild(StringTable.igx(-474635519));
			child.SetActive(true);
			if (item.RemainingTime > 0f)
			{
				child.GetChild<UILabel>(StringTable.igx(-474622543)).text = TextHelper.FormatSeconds(item.RemainingTime);
			}
			else
			{
				child.GetChild<UILabel>(StringTable.igx(-474622543)).text = Localization.Get(StringTable.igx(-474635502));
				base.UIObject.Grayscale(true);
				UpdateManager.UnregisterCallback(this, UpdateStage.Second);
			}
		}
	}

	/// <summary>
	/// The UI is touched only while not disposed, but the tick is unregistered either way because
	/// that call does not touch the UI.
	/// </summary>
	private void ResetExpiry()
	{
		if (!base.IsDisposed)
		{
			base.UIObject.GetChild(StringTable.igx(-474635519)).SetActive(false);
			base.UIObject.Grayscale(false);
		}
		UpdateManager.UnregisterCallback(this, UpdateStage.Second);
	}
}
/// <summary>
/// Ten buttons, each bound to one language key. The constructor marks the button for the current
/// language.
/// </summary>
public sealed class LanguagePanel : UIControl
{
    private GameObject selectedButton;

    /// <summary>
    /// Maps a language key to a button index. It is built by the first panel that sees a non-null
    /// current language and then shared by later panels.
    /// </summary>
    private static Dictionary<string, int> languageIndices;

    public LanguagePanel(GameObject root)
        : base(StringTable.igx(-474640818), root)
    {
        base.UIObject.GetEventListener(StringTable.igx(-474640850)).onClick = OnLanguage1Click;
        base.UIObject.GetEventListener(StringTable.igx(-474640834)).onClick = OnLanguage2Click;
        base.UIObject.GetEventListener(StringTable.igx(-474640882)).onClick = OnLanguage3Click;
        base.UIObject.GetEventListener(StringTable.igx(-474640866)).onClick = OnLanguage4Click;
        base.UIObject.GetEventListener(StringTable.igx(-474640663)).onClick = OnLanguage5Click;
        base.UIObject.GetEventListener(StringTable.igx(-474640647)).onClick = OnLanguage6Click;
        base.UIObject.GetEventListener(StringTable.igx(-474640695)).onClick = OnLanguage7Click;
        base.UIObject.GetEventListener(StringTable.igx(-474640680)).onClick = OnLanguage8Click;
        base.UIObject.GetEventListener(StringTable.igx(-474640721)).onClick = OnLanguage9Click;
        base.UIObject.GetEventListener(StringTable.igx(-474640706)).onClick = OnLanguage10Click;
        DebugLog.LogWarning(LocalizationLanguage.CurrentLanguage, new object[0]);
        string currentLanguage = LocalizationLanguage.CurrentLanguage;
        // With no current language, no button is marked.
        if (currentLanguage != null)
        {
            if (languageIndices == null)
            {
                var dictionary = new Dictionary<string, int>(10);
                dictionary.Add(StringTable.igx(-474621515), 0);
                dictionary.Add(StringTable.igx(-474621443), 1);
                dictionary.Add(StringTable.igx(-474621494), 2);
                dictionary.Add(StringTable.igx(-474619261), 3);
                dictionary.Add(StringTable.igx(-474621501), 4);
                dictionary.Add(StringTable.igx(-474621480), 5);
                dictionary.Add(StringTable.igx(-474621487), 6);
                dictionary.Add(StringTable.igx(-474621522), 7);
                dictionary.Add(StringTable.igx(-474621529), 8);
                dictionary.Add(StringTable.igx(-474621508), 9);
                languageIndices = dictionary;
            }
            int value;
            // An unknown language key leaves every button unmarked.
            if (languageIndices.TryGetValue(currentLanguage, out value))
            {
                switch (value)
                {
                    case 0:
                        // The current language is passed here, so SelectLanguage's equality check
                        // sees no change and only moves the highlight.
                        SelectLanguage(base.UIObject.GetChild(StringTable.igx(-474640850)), StringTable.igx(-474621515));
                        break;
                    case 1:
                        SelectLanguage(base.UIObject.GetChild(StringTable.igx(-474640834)), StringTable.igx(-474621443));
                        break;
                    case 2:
                        SelectLanguage(base.UIObject.GetChild(StringTable.igx(-474640882)), StringTable.igx(-474621494));
                        break;
                    case 3:
                        SelectLanguage(base.UIObject.GetChild(StringTable.igx(-474640866)), StringTable.igx(-474619261));
                        break;
                    case 4:
                        SelectLanguage(base.UIObject.GetChild(StringTable.igx(-474640663)), StringTable.igx(-474621501));
                        break;
                    case 5:
                        SelectLanguage(base.UIObject.GetChild(StringTable.igx(-474640647)), StringTable.igx(-474621480));
                        break;
                    case 6:
                        SelectLanguage(base.UIObject.GetChild(StringTable.igx(-474640695)), StringTable.igx(-474621487));
                        break;
                    case 7:
                        SelectLanguage(base.UIObject.GetChild(StringTable.igx(-474640680)), StringTable.igx(-474621522));
                        break;
                    case 8:
                        SelectLanguage(base.UIObject.GetChild(StringTable.igx(-474640721)), StringTable.igx(-474621529));
                        break;
                    case 9:
                        SelectLanguage(base.UIObject.GetChild(StringTable.igx(-474640706)), StringTable.igx(-474621508));
                        break;
                }
            }
        }
    }
    /// <summary>
    /// Moves the highlight child from the previous button to the new one. Only when the language
    /// differs does it store it, save a null push registration id and return to splash. Clicking
    /// the active language just re-highlights.
    /// </summary>
    private void SelectLanguage(GameObject button, string language)
    {
        if (this.selectedButton != null)
        {
            this.selectedButton.GetChild(StringTable.igx(-474640753)).SetActive(false);
            this.selectedButton = null;
        }
        this.selectedButton = button;
        if (this.selectedButton != null)
        {
            this.selectedButton.GetChild(StringTable.igx(-474640753)).SetActive(true);
        }
        if (!LocalizationLanguage.CurrentLanguage.Equals(language))
        {
            LocalizationLanguage.CurrentLanguage = language;
            PushNotificationService.SaveRegistrationId(null);
            SH.Scene.SplashScene.ReturnToSplash();
        }
    }
    private void OnLanguage1Click(GameObject button)
    {
        this.SelectLanguage(button, StringTable.igx(-474621515));
    }
    private void OnLanguage2Click(GameObject button)
    {
        this.SelectLanguage(button, StringTable.igx(-474621443));
    }
    private void OnLanguage3Click(GameObject button)
    {
        this.SelectLanguage(button, StringTable.igx(-474621494));
    }
    private void OnLanguage4Click(GameObject button)
    {
        this.SelectLanguage(button, StringTable.igx(-474619261));
    }
    private void OnLanguage5Click(GameObject button)
    {
        this.SelectLanguage(button, StringTable.igx(-474621501));
    }
    private void OnLanguage6Click(GameObject button)
    {
        this.SelectLanguage(button, StringTable.igx(-474621480));
    }
    private void OnLanguage7Click(GameObject button)
    {
        this.SelectLanguage(button, StringTable.igx(-474621487));
    }
    private void OnLanguage8Click(GameObject button)
    {
        this.SelectLanguage(button, StringTable.igx(-474621522));
    }
    private void OnLanguage9Click(GameObject button)
    {
        this.SelectLanguage(button, StringTable.igx(-474621529));
    }
    private void OnLanguage10Click(GameObject button)
    {
        this.SelectLanguage(button, StringTable.igx(-474621508));
    }
}
/// <summary>
/// Builds LordListItem3 rows for a virtualized list, giving every row the callback passed at
/// construction.
/// </summary>
public sealed class PoolItemFactory : IVirtualizedItemFactory
{
	private ValueCallback<LordListItem3> itemCallback;

	public PoolItemFactory(ValueCallback<LordListItem3> callback)
	{
		itemCallback = callback;
	}

	public IVirtualizedListItem Create(GameObject root)
	{
		return new LordListItem3(root, itemCallback);
	}
}
public sealed partial class WebViewDialog : UIDialog
{
    public WebViewDialog()
    {
    }
    /// <summary>
    /// The panel is full height and one third of the manual screen width, placed dialogSize.x/2 +
    /// width/2 right of centre. For example, a 1200x800 dialog size gives a 400x800 background at x
    /// 800.
    /// </summary>
    protected void _InitializeDialog(string title, string htmlUrl)
    {
        var state = new DialogState();
        state.content = htmlUrl;
        state.dialog = this;
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;
        state.dialogSize = AppEnvironment.GetManualScreenSize();
        state.background = this.DialogObject.GetChild<UISprite>(StringTable.igx(-474631528));
        state.background.height = (int)state.dialogSize.y;
        state.background.width = (int)(state.dialogSize.x / 3f);
        this.DialogObject.transform.localPosition = new Vector3(state.dialogSize.x / 2f + state.background.width / 2, 0f, this.DialogObject.transform.localPosition.z);
        this.DialogObject.GetChild<UILabel>(StringTable.igx(-474631528), StringTable.igx(-474648953), StringTable.igx(-474624785)).text = title;
        // Insets turn UI units into pixels by scaling each amount by screen size over dialog size:
        // 128 top, 32 bottom, 40 right, and width*2+80 left. With a 1200 dialog width, a 2400
        // screen width and a width of 400, the left inset is 2400*(880/1200), which is 1760
        // pixels.
        var num = (int)(UniWebViewHelper.screenHeight * (128f / state.dialogSize.y));
        var num2 = (int)(UniWebViewHelper.screenHeight * (32f / state.dialogSize.y));
        var num3 = (int)(UniWebViewHelper.screenWidth * (40f / state.dialogSize.x));
        var num4 = (int)(UniWebViewHelper.screenWidth * ((state.background.width * 2f + 80f) / state.dialogSize.x));
        state.webView = this.DialogObject.GetComponentInChildren<UniWebView>();
        // The view shows itself once loading completes, over a fully transparent background.
        state.webView.autoShowWhenLoadComplete = true;
        state.webView.insets = new UniWebViewEdgeInsets(num, num4, num2, num3);
        state.webView.SetBackgroundColor(new Color(1f, 1f, 1f, 0f));
        // Loading goes through UpdateManager.BeginInvoke with the captured state, so setting the
        // url and calling Load happen on a later update, not during initialization.
        UpdateManager.BeginInvoke(new Action(state.LoadPage));
    }
    /// <summary>
    /// Builds the dialog under the game view root from the named resource, with title and htmlUrl
    /// as its two arguments.
    /// </summary>
    public static WebViewDialog Create(string title, string htmlUrl)
    {
        return UIDialog.CreateDialog<WebViewDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474662099), new object[2]
        {
            title,
            htmlUrl
        });
    }

    private sealed partial class DialogState
    {
        /// <summary>
        /// Carries what the deferred load needs once initialization has returned; LoadPage reads
        /// only webView and content.
        /// </summary>
        internal Vector2 dialogSize;

        internal UISprite background;

        internal UniWebView webView;

        internal string content;

        internal WebViewDialog dialog;

        /// <summary>
        /// Loads the page into the web view.
        /// </summary>
        internal void LoadPage()
        {
            webView.url = content;
            webView.Load();
        }
    }
}
