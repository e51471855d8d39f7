/*
 * Game-wide tunables held in one lazily loaded instance. The Current getter loads it from
 * persistent storage on first use; the setter saves a replacement. Both then call
 * ApplyRuntimeSettings, which copies selected values into static settings of screen geometry,
 * touch input and the socket layer. Boolean properties mostly read single bits of FeatureFlags,
 * some true when the bit is set and others when it is clear. Static helpers look values up in tier
 * arrays: FindTierIndex counts thresholds reached, GetTierValue clamps a 1-based level, and
 * RoundToTier snaps a value to a row's step.
 */
using System;
using Mineria.Data;

public sealed class GameSettings2
{
	/// <summary>
	/// Backing store for Current; null until the first read or the first non-null assignment.
	/// </summary>
	[Singleton]
	private static GameSettings2 current;

	[StringKey("A")]public string ServerAddress;
	[StringKey("B")]public int MaxHeroLevel = 15;
	[StringKey("C")]public int CacheLifetimeSeconds = 86400;
	[StringKey("E")]public int[] PopupDelays = new int[]{0, 250, 1000};
	[StringKey("F")]public float ZoomMultiplier = 1f;
	[StringKey("G")]public float IdleThresholdSeconds = 300;
	[StringKey("H")]public long[][] ResourceTiers;
	[StringKey("I")]public int SyncIntervalSeconds = 60;
	[StringKey("J")]public int ItemsPerPage = 100;
	[StringKey("K")]public int[] ScrollStepSizes = new int[]{50, 250, 1000};
	[StringKey("L")]public int RetryLimit = 15;
	[StringKey("M")]public int ReportRetentionDays = 3;
	[StringKey("N")]public int DisplayWindowSeconds = 120;
	[StringKey("O")]public int HeroSlotCount = 15;
	[StringKey("P")]public int BatchSize = 10;
	[StringKey("Q")]public int RequestTimeoutMs = 5000;
	[StringKey("R")]public int MaxQueueSize = 60;
	[StringKey("S")]public int ListPageSize = 50;
	[StringKey("T")]public int MaxLoginAttempts = 5;
	[StringKey("U")]public int SearchResultLimit = 200;
	[StringKey("V")]public int TokenLifetimeMinutes = 720;
	[StringKey("W")]public int NotificationLimit = 10;
	[StringKey("X")]public int ChatHistoryLimit = 72;
	[StringKey("Y")]public int SessionLifetimeSeconds = 14400;
	[StringKey("Z")]public int[] RetryDelays = new int[]{15, 30, 60};
	[StringKey("AA")]public float ZoomMinimum = 0.05f;
	[StringKey("AB")]public float ZoomMaximum = 360;
	[StringKey("AC")]public float ZoomDefault = 1f;
	[StringKey("AD")]public float ZoomStep = 0.1f;
	[StringKey("AE")]public int HistoryWindowHours = 48;
	[StringKey("AF")]public int CacheEntryLimit = 1000;
	[StringKey("AG")]public float AnimationSpeed = 0.1f;
	[StringKey("AH")]public float ScaleDefault = 1f;
	[StringKey("AI")]public int ThumbnailSize = 20;
	[StringKey("AJ")]public int ImageCacheLimit = 100;
	[StringKey("AK")]public int AvatarRefreshSeconds = 15;
	[StringKey("AL")]public int ToastDurationSeconds = 300;
	[StringKey("AM")]public int MaxToastCount = 10;
	[StringKey("AN")]public int ReferralWindowSeconds = 43200;
	[StringKey("AO")]public float DragThreshold = 0.2f;
	[StringKey("AP")]public int MaxRetryAttempts = 3;
	[StringKey("AQ")]public int ChatMessageMaxLength = 500;
	[StringKey("AR")]public int ConcurrentDownloads = 2;
	[StringKey("AS")]public float LongPressSeconds = 5;
	[StringKey("AT")]public float DoubleTapSeconds = 2.5f;
	[StringKey("AU")]public float PanelFadeSeconds = 3;
	[StringKey("AV")]public float TooltipDelaySeconds = 30;
	[StringKey("AW")]public int MinimumRefreshMs = 1000;
	[StringKey("AX")]public long ReconnectWindowMs = 180000;
	[StringKey("AY")]public int MaxFavourites = 20;
	[StringKey("AZ")]public int MaxBookmarks = 20;
	[StringKey("BA")]public int MaxSearchHistory = 20;
	[StringKey("BB")]public int MapTileLimit = 200;
	[StringKey("BC")]public int MapTileBatch = 200;
	[StringKey("BE")]public float ShakeIntensity = 0.1f;
	[StringKey("BF")]public float ShakeDecay = 0.2f;
	[StringKey("BG")]public int MaxPinnedItems = 10;
	[StringKey("BH")]public int PinnedLifetimeSeconds = 180;
	[StringKey("BJ")]public long[] BaseTimes;
	/// <summary>
	/// Ascending thresholds. Passed to FindTierIndex, a value of 20000 would give index 2, since
	/// 1000 and 10000 are reached and 50000 is not.
	/// </summary>
	[StringKey("BK")]public long[] ReputationThresholds = new long[]{1000, 10000, 50000, 100000};
	[StringKey("BL")]public int MaxAlliesDisplayed = 10;
	[StringKey("BM")]public float ScoutSpreadFactor = 0.15f;
	/// <summary>
	/// Default text comes from the string table when the instance is constructed.
	/// </summary>
	[StringKey("BN")]public string DefaultLanguageCode = StringTable.igx(-474684677);
	/// <summary>
	/// Base value for GetMultipliedValue, and its result unchanged when the requested cell is out
	/// of range.
	/// </summary>
	[StringKey("BO")]public int BaseCooldownSeconds = 60;
	/// <summary>
	/// Grid read by GetMultipliedValue; rows may differ in length, since each row's Length is
	/// checked separately.
	/// </summary>
	[StringKey("BP")]public float[][] TroopMultipliers;
	[StringKey("BQ")]public int DailyResetSeconds = 86400;
	[StringKey("BR")]public int MaxLoginRetries = 20;
	[StringKey("BS")]public int MaxTroopTypes = 5;
	/// <summary>
	/// Eleven ascending entries starting at 0. Under FindTierIndex, any non-negative value reaches
	/// at least index 1, and 1000000 or more returns 11.
	/// </summary>
	[StringKey("BT")]public long[] CostThresholds = new long[]{0, 100, 1000, 5000, 10000, 20000, 50000, 100000, 200000, 500000, 1000000};
	[StringKey("BU")]public int MaxHeroSkills = 4;
	[StringKey("BV")]public int MaxMailPerPage = 50;
	[StringKey("BW")]public int MaxPendingInvites = 5;
	[StringKey("BX")]public int BuildingHealRate = 10;
	[StringKey("BY")]public int HeartbeatSeconds = 60;
	[StringKey("CC")]public int MaxRecentSearches = 50;
	[StringKey("CD")]public int MaxSquadCount = 3;
	[StringKey("CE")]public int MaxCityBuildings = 2000;
	[StringKey("CF")]public int MinimumGuildRank = 1;
	[StringKey("CG")]public int MaxGuildMembersPreview = 5;
	[StringKey("CH")]public long[][] CostTable;
	[StringKey("CI")]public long[][] RefundTable;
	[StringKey("CJ")]public float[] GatherRates;
	[StringKey("CK")]public long[][] MarchTiers;
	[StringKey("CL")]public long[][] ScoutTiers;
	/// <summary>
	/// Bit set read by the properties below. Those comparing with 0 are on while their bit is
	/// clear, so a zero FeatureFlags enables them; the others stay off until their bit is set.
	/// </summary>
	[StringKey("CM")]public int FeatureFlags;
	[StringKey("CN")]public long[] BoostDurations;
	[StringKey("CO")]public long[] RallyDurations;
	[StringKey("CP")]public float TileSizeUnits = 40;
	[StringKey("CQ")]public float MinimumZoomLevel = 2;
	[StringKey("CR")]public float CameraSmoothing = 0.1f;
	[StringKey("CS")]public float CameraDeadZone = 0.5f;
	[StringKey("CT")]public int MaxSelectedUnits = 5;
	[StringKey("CU")]public float SelectionRadius = 14;
	[StringKey("CV")]public float ShiftRadius = 5;
	[StringKey("CW")]public float EdgeScrollRadius = 14;
	[StringKey("CX")]public long[] PremiumCosts = new long[]{100000, 100000, 1000000, 5000000};
	[StringKey("CY")]public long[] ReferralRewardCounts = new long[]{5, 5, 5, 5, 5, 10, 10, 10, 10, 10, 25, 25, 25, 25, 25, 50, 50, 50, 50, 50};
	/// <summary>
	/// Read through GetTierValue in HasElapsedSince. It has 20 entries, so level 3 reads 170, any
	/// level above 20 reads 600, and level 0 or below reads 120.
	/// </summary>
	[StringKey("CZ")]public long[] ReferralRequiredDays = new long[]{120, 145, 170, 195, 220, 245, 270, 295, 320, 345, 370, 395, 420, 445, 470, 495, 520, 545, 570, 600};
	[StringKey("DA")]public int ReferralWindowLength = 43200;
	[StringKey("DB")]public float RecentWindowSeconds = 3600;
	[StringKey("DC")]public int MaxChatRetention = 30;
	[StringKey("DE")]public int MaxAllianceInvites = 10;
	[StringKey("DF")]public int MaxPendingTrades = 1200;
	/// <summary>
	/// No initializer, so it is 0 unless stored data sets it.
	/// </summary>
	[StringKey("DG")]public int GuildGiftLimit;
	[StringKey("DH")]public int GuildGiftCooldown;
	[StringKey("DI")]public string SupportChannelName = StringTable.igx(-474684684);
	[StringKey("DJ")]public int CityLevelCap = 15;
	[StringKey("DK")]public int ReconnectDelaySeconds = 1800;
	[StringKey("DL")]public int WeeklyCycleDays = 7;
	[StringKey("DM")]public int MaxEventSlots = 20;
	[StringKey("DN")]public int EventCycleSeconds = 86400;
	[StringKey("DO")]public int ScoutLimit;
	[StringKey("DT")]public string ReportPortalUrl = StringTable.igx(-474684712);
	[StringKey("DU")]public int WeekdayCount = 7;
	[StringKey("DV")]public int MaxMessageQueue = 200;
	[StringKey("DW")]public int MaxBroadcastQueue = 100;
	[StringKey("DX")]public int TutorialTimeoutSeconds = 3600;
	[StringKey("DY")]public int CooldownHourSeconds = 3600;
	[StringKey("EA")]public int MaxTutorialSteps = 6;
	[StringKey("EB")]public int LongCooldownSeconds = 7200;
	[StringKey("EC")]public int MaxDailyTasks = 40;
	[StringKey("ED")]public float BoostMultiplier = 3;
	[StringKey("EF")]public int ShortTermSeconds = 259200;
	[StringKey("EG")]public int WeekSeconds = 604800;
	[StringKey("EH")]public int ShopRefreshLimit;
	[StringKey("EP")]public int ReportRetentionDaysShort = 30;
	[StringKey("EQ")]public int MinimumTier = 1;
	[StringKey("ER")]public int MaximumTier = 2;
	[StringKey("ES")]public string TrackingKey = StringTable.igx(-474684579);
	[StringKey("ET")]public int[] StarterPacks;
	[StringKey("EU")]public int MaxMarchSlots = 18;
	[StringKey("FH")]public float SpawnDensity = 0.00025f;
	[StringKey("FI")]public string[][] ServerLabels;
	[StringKey("FN")]public int ReportGraceSeconds = 300;
	[StringKey("FO")]public int MonthlyCycles = 12;
	[StringKey("FQ")]public int MaxDiscountTiers = 5;
	[StringKey("FU")]public int DailyQuestLimit;
	[StringKey("FV")]public string TranslationUrl;
	[StringKey("FW")]public string SupportUrl;
	[StringKey("GA")]public int MaxHistoryEntries = 200;
	[StringKey("GB")]public int ExpiryWindowSeconds = 1800;
	[StringKey("GC")]public int MaxNotifications = 30;
	[StringKey("GD")]public int PollIntervalSeconds = 900;
	[StringKey("GE")]public int DailyCapSeconds = 28800;
	[StringKey("GF")]public long[] TimedRewardIds = new long[]{1000};
	[StringKey("GG")]public long BaseReward = 100;
	[StringKey("GI")]public string ChatLocale;
	[StringKey("GK")]public int DayLengthSeconds = 86400;
	[StringKey("GL")]public int WeekLengthSeconds = 604800;
	[StringKey("GM")]public int MaxRetries = 10;
	[StringKey("GN")]public string PrivacyUrl = StringTable.igx(-474684626);
	[StringKey("GO")]public string TermsUrl = StringTable.igx(-474684618);
	[StringKey("GP")]public float MapRotationDegrees = 360f;
	[StringKey("GQ")]public float MaxZoomDistance = 10f;
	[StringKey("GR")]public float MinZoomDistance = 1f;
	[StringKey("GS")]public float ScrollSensitivity = 1f;
	[StringKey("HA")]public int MaxTabsVisible = 8;

	[Singleton]
	public bool CrossKingdomArmyOperationEnabled
	{
		get { return (this.FeatureFlags & 2) > 0; }
	}

	[Singleton]
	public bool ShopDisabled
	{
		get { return (this.FeatureFlags & 8) > 0; }
	}

	[Singleton]
	public bool GuildGiftDisabled
	{
		// Reads GuildGiftLimit rather than a FeatureFlags bit; true only for a positive limit.
		get { return this.GuildGiftLimit > 0; }
	}

	[Singleton]
	public bool WorldChatEnabled
	{
		get { return (this.FeatureFlags & 32) > 0; }
	}

	[Singleton]
	public bool DisableDailyQuest
	{
		get { return (this.FeatureFlags & 64) > 0; }
	}

	[Singleton]
	public bool EnableMultiAccount
	{
		get { return (this.FeatureFlags & 128) > 0; }
	}

	[Singleton]
	public bool UseLegacyRatingUI
	{
		get { return (this.FeatureFlags & 256) > 0; }
	}

	[Singleton]
	public bool DisableBarrackBoost
	{
		get { return (this.FeatureFlags & 512) > 0; }
	}

	[Singleton]
	public bool DisableTranslation
	{
		get { return (this.FeatureFlags & 1024) > 0; }
	}

	[Singleton]
	public bool EnableHero
	{
		// Inverted sense, as in the next three properties and EnableHelpshiftContactUs: true while
		// the bit is clear.
		get { return (this.FeatureFlags & 4096) == 0; }
	}

	[Singleton]
	public bool EnableEvent
	{
		get { return (this.FeatureFlags & 8192) == 0; }
	}

	[Singleton]
	public bool EnableTitle
	{
		get { return (this.FeatureFlags & 16384) == 0; }
	}

	[Singleton]
	public bool EnableBuildingHealthBuffFix
	{
		get { return (this.FeatureFlags & 32768) == 0; }
	}

	[Singleton]
	public bool NoShieldNearTempleInKvK
	{
		get { return (this.FeatureFlags & 131072) > 0; }
	}

	[Singleton]
	public bool NoEnergyCapOnHospital
	{
		get { return (this.FeatureFlags & 262144) > 0; }
	}

	[Singleton]
	public bool NoEnergyCapOnBarrack
	{
		get { return (this.FeatureFlags & 1048576) > 0; }
	}

	[Singleton]
	public bool ShowRivalKingdomRegionAsRed
	{
		get { return (this.FeatureFlags & 2097152) > 0; }
	}

	[Singleton]
	public bool DisableChatTranslation
	{
		// Also true whenever DisableTranslation is, so bit 1024 switches off chat translation as
		// well as bit 4194304.
		get { return this.DisableTranslation || (this.FeatureFlags & 4194304) > 0; }
	}

	[Singleton]
	public bool EnableCityLevelAsReferralCodeCap
	{
		get { return (this.FeatureFlags & 8388608) > 0; }
	}

	[Singleton]
	public bool EnableHelpshiftContactUs
	{
		get { return (this.FeatureFlags & 16777216) == 0; }
	}

	[Singleton]
	public bool EnableZendeskSupport
	{
		get { return (this.FeatureFlags & 33554432) > 0; }
	}

	[Singleton]
	public bool EnableTroopBoostDynamicCost
	{
		get { return (this.FeatureFlags & 67108864) > 0; }
	}

	[Singleton]
	public bool HideKingdomAge
	{
		// The long mask widens the int FeatureFlags with sign extension, which keeps bit 31 in
		// place, so this is true exactly when FeatureFlags is negative.
		get { return (this.FeatureFlags & 2147483648L) > 0L; }
	}

	public static int FindTierIndex(long[] tiers, long value)
	{
		// Counts the leading entries that value reaches, assuming ascending tiers. With
		// CostThresholds, 1500 passes 0, 100 and 1000 and stops at 5000, returning 3. It returns 0
		// for an empty array or a value below the first entry, and tiers.Length when every entry
		// is reached.
		int index = 0;
		while (index < tiers.Length && value >= tiers[index])
		{
			index++;
		}
		return index;
	}

	public static long GetTierValue(long[] tiers, int level)
	{
		// Clamps level into 1..Length and converts it to a 0-based index: level 0 or -5 reads the
		// first entry, and a level past the end reads the last. An empty array gives index -1 and
		// throws IndexOutOfRangeException.
		return tiers[Math.Min(Math.Max(level, 1), tiers.Length) - 1];
	}

	/// <summary>
	/// Each row is read as {start, step}, and rows are expected in ascending start order.
	/// </summary>
	public static long RoundToTier(long[][] tiers, long value)
	{
		int index = 0;
		// The loop stops at the first row whose start exceeds value; one step back is then the
		// last row starting at or below value.
		for (; index < tiers.Length; index++)
		{
			if (tiers[index][0] > value)
			{
				break;
			}
		}
		// Row 0 is used when value is below every start, so the result can snap below that start.
		index = Math.Max(0, index - 1);
		// Snaps value to the nearest multiple of the row's step, measured from its start. With
		// rows {0,10} and {100,50}, value 137 picks row 1 and gives 100 + 50 * round(0.74) = 150.
		// Math.Round sends halves to the even neighbour, so 25 with row {0,10} gives 20.
		return tiers[index][0] + tiers[index][1] * (long)Math.Round((double)((float)(value - tiers[index][0]) / (float)tiers[index][1]));
	}

	public bool HasElapsedSince(DateTime start, int level)
	{
		// True once the seconds elapsed since start on the server clock reach the
		// ReferralRequiredDays entry that GetTierValue picks for level.
		return (ServerClock.GetServerNow() - start).TotalSeconds >= GetTierValue(this.ReferralRequiredDays, level);
	}

	public int GetMultipliedValue(int row, int column)
	{
		// Both indices are bounds-checked, so any out-of-range pair returns BaseCooldownSeconds
		// unchanged.
		int value = this.BaseCooldownSeconds;
		if (0 <= row && row < this.TroopMultipliers.Length && 0 <= column && column < this.TroopMultipliers[row].Length)
		{
			// The int cast truncates toward zero: 60 * 1.25 gives 75, and 60 * 0.33 = 19.8 gives
			// 19.
			value = (int)(this.BaseCooldownSeconds * this.TroopMultipliers[row][column]);
		}
		return value;
	}

	[Singleton]
	public static GameSettings2 Current
	{
		get
		{
			// Loaded only on the first read. ApplyRuntimeSettings runs after the assignment
			// because it reads current.
			if (current == null)
			{
				// Loads from the same storage key the setter saves to.
				current = AppEnvironment.LoadPersistent<GameSettings2>(StringTable.igx(-474684668));
				ApplyRuntimeSettings();
			}
			return current;
		}
		set
		{
			// Null is ignored, so the setter can't clear the cached instance. A new value is saved
			// and then applied to the runtime statics.
			if (value != null)
			{
				current = value;
				AppEnvironment.SavePersistent<GameSettings2>(current, StringTable.igx(-474684668));
				ApplyRuntimeSettings();
			}
		}
	}

	/// <summary>
	/// Copies values into static settings elsewhere, which keep them until the next load or
	/// assignment of Current.
	/// </summary>
	private static void ApplyRuntimeSettings()
	{
		if (current != null)
		{
			// Tile size scales linearly with ZoomMultiplier: 1 gives 0.15 and 2 gives 0.3.
			ScreenGeometry.tileSize = 0.15f * current.ZoomMultiplier;
			Mineria.HumanInput.TouchGestureListener.IdleThreshold = current.IdleThresholdSeconds;
			ManagedSocket.ConnectTimeoutSeconds = current.ReportRetentionDaysShort;
			ManagedSocket.IdleTimeoutSeconds = current.SyncIntervalSeconds;
			ManagedSocket.PingIntervalSeconds = current.DisplayWindowSeconds;
			ManagedSocket.LatencyLimitMs = current.MinimumRefreshMs;
			GameSettings.ReapplyBatteryOption();
		}
	}
}
