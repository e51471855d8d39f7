using System;
using System.Collections.Generic;
using System.Reflection;
using SH.Model;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class AccountStoreTests
{
	static ItemData Item(int type, params int[] keyValues)
	{
		var effects = new List<ItemEffect>();
		for (int i = 0; i < keyValues.Length; i += 2)
			effects.Add(new ItemEffect(keyValues[i], keyValues[i + 1]));
		return new ItemData { ItemType = type, Attributes = effects.ToArray() };
	}

	static ProgressTable Tiers(params long[] thresholds)
	{
		var steps = new QuestStateMessage[thresholds.Length];
		for (int i = 0; i < steps.Length; i++)
			steps[i] = new QuestStateMessage { Timestamp = thresholds[i] };
		return new ProgressTable { Thresholds = steps };
	}

	// J2: an account field shows nothing while untouched, a spinner while the server checks it,
	// then a cross or a tick; leaving the field reports it for checking.
	[Fact]
	public void AccountFieldShowsItsCheckState()
	{
		var field = new GameObject("e-mail");
		try
		{
			var input = field.AddComponent<UIInput>();
			var icon = new GameObject("Sprite");
			icon.transform.parent = field.transform;
			var sprite = icon.AddComponent<UISprite>();
			var spinner = icon.AddComponent<Mineria.GUI.AutoRotate>();
			var indicator = new InputStatusIndicator(input);
			Assert.False(icon.activeSelf);

			indicator.SetState(InputStatusIndicator.IndicatorState.Verifying);
			Assert.True(icon.activeSelf);
			Assert.True(spinner.enabled);
			indicator.SetState(InputStatusIndicator.IndicatorState.Error);
			Assert.Equal("ErrorMark", sprite.spriteName);
			Assert.False(spinner.enabled);
			indicator.SetState(InputStatusIndicator.IndicatorState.Correct);
			Assert.Equal("symbol_confirm", sprite.spriteName);

			int checks = 0;
			indicator.AddListener(which => checks++);
			field.GetEventListener().onSelect(field, true);
			Assert.Equal(InputStatusIndicator.IndicatorState.Disabled, indicator.GetState());
			Assert.Equal(0, checks);
			field.GetEventListener().onSelect(field, false);
			Assert.Equal(1, checks);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(field);
		}
	}

	// J34: a quest is done at its target, and a quest already listed is not offered again.
	[Fact]
	public void QuestIsCompleteAtTargetAndListedQuestsAreNotOfferedAgain()
	{
		var quest = new QuestProgress { definition = new ServerRecord2 { label = "q7" }, progress = 4, target = 5 };
		Assert.False(quest.IsCompleted);
		quest.progress = 5;
		Assert.True(quest.IsCompleted);

		var seen = new QuestProgress2 { questIds = new[] { "q1", "q7" } };
		Assert.False(seen.IsQuestAvailable(quest));
		Assert.True(seen.IsQuestAvailable(new QuestProgress { definition = new ServerRecord2 { label = "q9" } }));
		Assert.True(new QuestProgress2().IsQuestAvailable(quest));
	}

	// J34: the popup of a quest in the list tells that quest's description.
	[Fact]
	public void QuestPopupShowsTheDescriptionOfItsQuest()
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		var log = new QuestLog();
		typeof(QuestLog).GetField("mDailyQuests", Any).SetValue(log, new[] { new QuestProgress { definition = new ServerRecord2 { title = "Gather {0}" }, progress = 5, target = 5 } });
		var player = (Player)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Player));
		typeof(Player).GetField("quests", Any).SetValue(player, log);
		typeof(Player).GetField("current", Any).SetValue(null, player);
		var root = new GameObject("UI Root");
		root.AddComponent<UIRoot>().manualHeight = 1280;
		typeof(GameViewHelper).GetField("_rootObject", Any).SetValue(null, root);
		GameObject prefab = JobTests.AnchoredPopupPrefab("/System/GUI/Quest/UI_Quest_Description");
		try
		{
			QuestActionDialog popup = QuestActionDialog.Create(new Rect(100f, 200f, 50f, 50f), 0);
			Assert.Equal("Gather 5", popup.GetMessage());
			popup.CloseDialog();
		}
		finally
		{
			typeof(GameViewHelper).GetField("_rootObject", Any).SetValue(null, null);
			typeof(Player).GetField("current", Any).SetValue(null, null);
			UnityEngine.Object.DestroyImmediate(prefab, true);
			UnityEngine.Object.DestroyImmediate(root);
		}
	}

	// J35: an event runs from Begin plus the start offset to End less the closing offset, and the
	// milestones newly reached are counted between the saved and the server score.
	[Fact]
	public void EventWindowsAndNewMilestones()
	{
		var now = ServerClock.GetServerNow();
		var mode = new GameModeInfo { Order = 3600, SortIndex = 600, Rules = Tiers(100, 200, 400) };
		var evt = new TimedEvent { Begin = now.AddMinutes(-30), End = now.AddDays(1), TimeOffsets = mode };
		Assert.True(evt.IsWaiting);
		Assert.InRange(evt.LeadingPeriod.TotalMinutes, 29, 30);
		Assert.Equal(TimeSpan.Zero, evt.RemainingPeriod);

		evt.Begin = now.AddHours(-2);
		Assert.True(evt.IsActive);
		evt.End = now.AddMinutes(5);
		Assert.True(evt.IsClosed);
		Assert.False(evt.IsExpired);

		var server = new RecordEntry { Amount = 250 };
		Assert.Equal(2, evt.GetRequiredPoints(server, new RecordEntry { Amount = 50 }));
		Assert.Equal(2, evt.GetRequiredPoints(server, null));
		Assert.Equal(0, evt.GetRequiredPoints(new RecordEntry { Amount = 50 }, server));
		evt.TimeOffsets = null;
		Assert.Equal(0, evt.GetRequiredPoints(server, null));
	}

	[Fact]
	public void EventProgressAndLevelRewards()
	{
		var rules = Tiers(100, 200, 400);
		Assert.Equal(-1, rules.FindTierIndexAt(99));
		Assert.Equal(1, rules.FindTierIndexAt(399));
		Assert.Equal(2f / 3f + 0.5f / 3f, rules.GetProgressRatio(300), 4);
		Assert.Equal(1f, rules.GetProgressRatio(5000));

		var low = new GiftOffer { Id = "low" };
		var high = new GiftOffer { Id = "high" };
		rules.Extras = new[] { new GiftTemplate { Priority = 1, Quantity = 10, Reward = low }, new GiftTemplate { Priority = 8, Quantity = 20, Reward = high } };
		var mode = new GameModeInfo { Rules = rules };
		Assert.Same(low, mode.FindRuleForLevel(9));
		Assert.Same(high, mode.FindRuleForLevel(11));
		Assert.Null(mode.FindRuleForLevel(21));
	}

	// J36: a store price is updated in place or added.
	[Fact]
	public void StorePricesAreUpdatedInPlaceOrAdded()
	{
		var catalog = new ProductCatalog();
		catalog.AddProduct("gems_1", "USD", "0.99", "$0.99");
		catalog.AddProduct("gems_2", "USD", "4.99", "$4.99");
		catalog.AddProduct("gems_1", "EUR", "0.89", "0,89 €");

		Assert.Equal(2, catalog.products.Length);
		Assert.Equal("0,89 €", catalog.FindProduct("gems_1").FormattedPrice);
		Assert.Equal("EUR", catalog.FindProduct("gems_1").Currency);
		Assert.Null(catalog.FindProduct("gems_3"));
	}

	// J37: usable items, shop prices, and the speed-up price for an amount, by capacity rank.
	[Fact]
	public void ItemUseRulesAndShopPrice()
	{
		Assert.True(Item(1, 8, 3).IsUsable);
		Assert.True(Item(49).IsUsable);
		Assert.False(Item(2, 0, 4).IsUsable);
		Assert.Equal(0, Item(3, 11, 250).Price);
		Assert.Equal(250, Item(3, 23, 1, 11, 250).Price);
		Assert.Equal(-1, Item(3).GetAttributeValue(7));

		var catalog = new ItemCatalog
		{
			Info = new[] { Item(10, 23, 1, 17, 3600, 11, 300), Item(11, 23, 1, 17, 60, 11, 10), Item(12, 17, 5, 11, 1) }
		};
		Assert.Equal(10, catalog.GetPrice(30));
		Assert.Equal(300, catalog.GetPrice(600));
		Assert.Equal(900, catalog.GetPrice(7500));
	}

	// J38: the joining reward is the type 2 reward; milestones are type 1, shortest first, and
	// drop out of the offered rewards once they unlock.
	[Fact]
	public void ReferralJoiningAndMilestoneRewards()
	{
		var join = new TextTemplate { Key = "join", Maximum = 2 };
		var later = new TextTemplate { Key = "m30", Maximum = 1, Duration = 30 };
		var sooner = new TextTemplate { Key = "m7", Maximum = 1, Duration = 7 };
		var set = new EventRewardSet { Rewards = new[] { later, join, sooner }, UnlockTime = ServerClock.GetServerNow().AddDays(1) };

		Assert.Same(join, set.JoiningReward);
		Assert.Equal(new[] { sooner, later }, set.MilestoneRewards);
		Assert.Equal(3, set.AvailableRewards.Length);
		Assert.Same(sooner, set.FindReward("m7"));

		set.UnlockTime = ServerClock.GetServerNow().AddDays(-1);
		Assert.Equal(new[] { join }, set.AvailableRewards);
	}

	// J39: the news page is the one for the player's language, else the English one, and the
	// latest post time is the newest of its times.
	[Fact]
	public void NewsFallsBackToEnglishAndKnowsItsLatestPost()
	{
		// Set in memory only, as the setter would store it in the preferences, and put back.
		FieldInfo language = typeof(Mineria.GUI.LocalizationLanguage).GetField("s_language", BindingFlags.NonPublic | BindingFlags.Static);
		object before = language.GetValue(null);
		language.SetValue(null, "FR");
		try
		{
			var first = new DateTime(2026, 3, 1);
			var newest = new DateTime(2026, 3, 9);
			var blog = new BlogInfo
			{
				entries = new[] { new RecordBundle { Name = "EN", Code = "https://news.invalid/en", Times = new[] { first, newest, first } } }
			};
			Assert.Equal("https://news.invalid/en", blog.Url);
			Assert.Equal(newest, blog.LatestBlog);
			Assert.Equal(string.Empty, new BlogInfo().Url);
			Assert.Equal(DateTime.MinValue, new BlogInfo().LatestBlog);

			blog.entries = new[] { blog.entries[0], new RecordBundle { Name = "FR", Code = "https://news.invalid/fr", Times = new[] { first } } };
			Assert.Equal("https://news.invalid/fr", blog.Url);
			Assert.Equal(first, blog.LatestBlog);
		}
		finally
		{
			language.SetValue(null, before);
		}
	}

	// J40: the music and sound switches are kept across a restart: a start reads them from what
	// the preferences hold, not from memory, and a switch turned is stored.
	[Fact]
	public void AudioSwitchesPersist()
	{
		try
		{
			Mineria.Audio.AudioManager.EnableMusic = true;
			PlayerPrefs.SetInt("MUSIC_PREF", 0);
			Mineria.Audio.AudioManager.SyncAudioSetting();
			Assert.False(Mineria.Audio.AudioManager.EnableMusic);
			Mineria.Audio.AudioManager.EnableSound = false;
			Assert.Equal(0, PlayerPrefs.GetInt("SOUND_PREF", 1));
		}
		finally
		{
			PlayerPrefs.DeleteKey("MUSIC_PREF");
			PlayerPrefs.DeleteKey("SOUND_PREF");
			Mineria.Audio.AudioManager.SyncAudioSetting();
		}
	}

	// J41: a reminder rescheduled under the same id replaces the earlier one, and cancelling by
	// prefix removes only that group.
	[Fact]
	public void LocalRemindersAreReplacedAndCancelledByGroup()
	{
		var saved = LocalNotifications.PendingNotifications;
		LocalNotifications.PendingNotifications = new Dictionary<string, LocalNotificationData>();
		try
		{
			var at = ServerClock.GetServerNow().AddHours(2);
			LocalNotifications.Schedule("build1", "first", at);
			LocalNotifications.Schedule("build1", "again", at.AddHours(1));
			LocalNotifications.Schedule("build2", "other", at);
			LocalNotifications.Schedule("army7", "march", at);

			Assert.Equal(3, LocalNotifications.PendingNotifications.Count);
			Assert.Equal("again", LocalNotifications.PendingNotifications["build1"].message);
			Assert.Equal(ServerClock.FromServerTime(at.AddHours(1)), LocalNotifications.PendingNotifications["build1"].fireDate);

			LocalNotifications.CancelByPrefix("build");
			Assert.Equal(new[] { "army7" }, new List<string>(LocalNotifications.PendingNotifications.Keys));
		}
		finally
		{
			LocalNotifications.CancelByPrefix("");
			LocalNotifications.PendingNotifications = saved;
		}
	}
}
