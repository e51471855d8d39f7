/*
 * Shows the guild's gifts in a virtualized list bound to an observable collection, together with
 * two counts and a gift-score progress bar. The collection is refilled from the guild's normalized
 * gifts at construction, when the guild reports a change to the watched properties, after a claim
 * succeeds, and after a gift is previewed. Touching a gift either claims it through a server
 * request behind a blocking dialog or marks it as previewed locally, depending on its state.
 */
using Mineria;
using Mineria.Data;
using SH.Model;
using System.Collections.Generic;
using UnityEngine;
using Mineria.GUI;

public sealed partial class GuildGiftsPanel : Mineria.GUI.UIControl
{
	private VirtualizedListView2 _list;
	private Mineria.Data.ObservableList<GiftOffer> _theItems;
	private UIWidget _masterLayout;
	private UIWidget _noDailyGiftLayout;
	private UIWidget _dailyGiftLayout;
	private UIProgressBar _progressBar;

	public GuildGiftsPanel(GameObject parent, UIScrollView scrollView) : base("widget_daily_gift", parent)
	{
		_theItems = new Mineria.Data.ObservableList<GiftOffer>();

		_masterLayout = UIObject.GetChild<UIWidget>("widget_master_layout");
		_noDailyGiftLayout = UIObject.GetChild<UIWidget>("widget_no_daily_gift");
		_dailyGiftLayout = UIObject.GetChild<UIWidget>("collection_daily_gift");
		_progressBar = _masterLayout.GetChild<UIProgressBar>("daily_gift_widget_progress_bar");

		_list = UIObject.GetChild<VirtualizedListView2>("collection_daily_gift", "daily_gift_scroll_view_panel");
		_list.ScrollView = scrollView;
		_list.Panel = scrollView.GetComponent<UIPanel>();
		_list.Data = _theItems;
		// The factory routes each item's touch to OnTouchHandler.
		_list.Factory = new ListItemFactory11(new ValueCallback<TimedOfferListItem>(this.OnTouchHandler));
		_list.ViewSize = AppEnvironment.GetManualScreenSize() - new Vector2(580, 128);

		OnDailyGiftChanged();

		// The subscription starts after the first fill; _DisposeInternal removes it before
		// destroying the list so a late change cannot refill it.
		Player.Current.CurrentGuild.PropertyChanged += OnQuestsChanged;
	}

	protected override void _DisposeInternal()
	{
		Player.Current.CurrentGuild.PropertyChanged -= OnQuestsChanged;

		ResourceHelper.DestroyAndClear(ref _list);
		ResourceHelper.DestroyAndClear(ref _theItems);

		base._DisposeInternal();
	}

	private void OnQuestsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		var change = new PropertyNameCollection(e);
		if (change.Contains(Constant.PropertyName.Quests.MASTER, Constant.PropertyName.Quests.DAILY_ON)) {
			OnDailyGiftChanged();
		}
	}

	private void OnDailyGiftChanged()
	{
		// Guards against a property change or refresh arriving after disposal.
		if (IsDisposed)
		{
			return;
		}
		_theItems.Clear();
		_theItems.AddRange(Player.Current.CurrentGuild.NormalizedGifts);

		// Entries with State 0 and State -1 are counted into the two labels; entries in any other
		// state are in neither count.
		int claimedAlready = 0;
		int unclaimedLeft = 0;
		for (int i = 0; i < _theItems.Count; i++) {
			switch (_theItems[i].State) {
				case 0:
					claimedAlready++;
					break;
				case -1:
					unclaimedLeft++;
					break;
			}
		}

		UIObject.GetChild<UILabel>("label_claimed_gifts_count", "label_count").text = claimedAlready.ToString("N0");
		UIObject.GetChild<UILabel>("label_gifts_unclaimed_gifts_count", "label_count").text = unclaimedLeft.ToString("N0");
		_progressBar.GetChild<UILabel>("label_captions").text = TextHelper.FormatLocalized("guild_gift_progress", new object[] {
			Player.Current.CurrentGuild.GiftScore, Player.Current.CurrentGuild.NextLevelGiftScore, Player.Current.CurrentGuild.GiftLevel });
		// A score of 150 toward 200 fills the bar to 0.75.
		_progressBar.value = (float)Player.Current.CurrentGuild.GiftScore / (float)Player.Current.CurrentGuild.NextLevelGiftScore;
		// With no gifts, the list area is hidden and the empty-state layout is re-anchored to the
		// master layout.
		if (_theItems.Count == 0) {
			_dailyGiftLayout.gameObject.SetActive(false);
			_noDailyGiftLayout.gameObject.SetActive(true);
			updateSublayout(_masterLayout.transform);
		} else {
			_dailyGiftLayout.gameObject.SetActive(true);
			_noDailyGiftLayout.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Change the UI Anchor show at the "No Daily Gift" mode.
	/// </summary>
	void updateSublayout(Transform wid)
	{
		// Left and right use relative 0 and 1 so the layout spans the target's full width. Top and
		// bottom both use relative 0 with offsets -52 and -852, which fixes the height at 800.
		_noDailyGiftLayout.leftAnchor.target = wid;
		_noDailyGiftLayout.rightAnchor.target = wid;
		_noDailyGiftLayout.topAnchor.target = wid;
		_noDailyGiftLayout.bottomAnchor.target = wid;

		_noDailyGiftLayout.leftAnchor.Set(0f, 0);
		_noDailyGiftLayout.rightAnchor.Set(1.0f, 0);
		_noDailyGiftLayout.topAnchor.Set(0f, -52.0f);
		_noDailyGiftLayout.bottomAnchor.Set(0f, -852.0f);
	}

	private void OnTouchHandler(TimedOfferListItem t)
	{
		var entry = t.Data as GiftOffer;
		if (entry != null) {
			// State 0 is the claimable state; any other state opens a preview.
			if (entry.State == 0) {
				OnClaimHandler(entry);
			} else {
				OnPreview(entry);
			}
		}
	}

	private void OnClaimHandler(GiftOffer l)
	{
		// The blocking dialog stays up until the deferred reply reaches OnClaimCompleted, which
		// closes it.
		var blocker = BlockingDialog.CreateBlockingDialog();
		var request = new AccountRequest();
		var body = new AccountRequestBody();
		body.SetId(l.Id);
		request.WithRequest(body).SetDeferredHandler(new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(
			(response, socket) => OnClaimCompleted(blocker, response, socket)));
	}

	/// <summary>
	/// The claimed gift's new state arrives with the sync; the list is redrawn from it.
	/// </summary>
	private void OnClaimCompleted(BlockingDialog blocker, BuildingUpgradeCompletedTask response, ManagedSocket socket)
	{
		// The blocker closes on failure too; the list is refreshed only on success.
		blocker.CloseDialog();
		if (Mineria.Network.BaseResponse.SUCCESS(response))
		{
			OnDailyGiftChanged();
		}
	}

	private void OnPreview(GiftOffer l)
	{
		var request = new InventoryNetTask();
		var body = new AccountRequestBody();
		body.SetId(l.Id);
		request.WithRequest(body);

		// GuildGiftState is rebuilt without this gift's entry and then given a new entry with
		// Value 2, so each id keeps a single entry. Gift counts and the list are then refreshed
		// from it.
		var states = new List<IdentifiedValue>();
		if (Player.Current.Gifts.GuildGiftState != null) {
			foreach (IdentifiedValue state in Player.Current.Gifts.GuildGiftState) {
				if (state.Id != l.Id) {
					states.Add(state);
				}
			}
		}
		states.Add(new IdentifiedValue() { Id = l.Id, Value = 2 });
		Player.Current.Gifts.GuildGiftState = states.ToArray();
		Player.Current.RefreshGiftCounts();
		OnDailyGiftChanged();
	}
}
