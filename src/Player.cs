/*
 * Holds one player's profile, inventory, buffs and guild state, and works out the values the game
 * UI shows from them. Most setters go through _SetProperty with a name taken from StringTable so
 * that observers hear about the change; derived getters are recomputed on every read from these
 * fields, GameSettings2 tables and the Continent. Items live in itemList, which SortItems reorders
 * after each change, and AddItem and ConsumeItem also update ResourceStock. SendBonusUpdate leads
 * to OnBonusUpdated, which can retry through ResendBonusUpdate. RequestStatsRefresh leads to
 * OnStatsRefreshed, which updates the report, mail and mark counters and the ignored-user list.
 * The static Current instance is loaded from persistent storage and saved again whenever it is
 * assigned.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using SH.Model;
using SH.GUI.Dialog;
using SH.Protocol;

public sealed partial class Player : ObservableEntity, ITileProvider
{
	/// <summary>
	/// Backing store for ItemArray and every item query below. SortItems keeps it ordered after
	/// each bulk assignment, add or consume.
	/// </summary>
	[Singleton]
	public ObservableList<Item> itemList = new ObservableList<Item>(StringTable.Get(-474688856), true, true);

	/// <summary>
	/// Backing store for Technologies. The getter builds a fresh padded array from this list on
	/// every read.
	/// </summary>
	[Singleton]
	public ObservableList<BuildingSlot> technologyList = new ObservableList<BuildingSlot>(StringTable.Get(-474688858), true, true);

	/// <summary>
	/// Replaced as a whole in OnStatsRefreshed from the response Tags. MessageContext.OnConfirmed
	/// adds entries, RemoveIgnoredUser removes them, and IsUserIgnored reads them.
	/// </summary>
	[Singleton]
	List<string> ignoredUsers = new List<string>();

	public Player()
	{
	}

	/// <summary>
	/// The nested comparisons amount to a switch over factions 0–3. Any other value leaves the
	/// result null.
	/// </summary>
	public static string GetFactionSymbol(int a)
	{
		string result = null;
		int num = a;
		if (num != 0)
		{
			if (num != 2)
			{
				if (num != 1)
				{
					if (num == 3)
					{
						result = StringTable.Get(-474688684);
					}
				}
				else
				{
					result = StringTable.Get(-474688698);
				}
			}
			else
			{
				result = StringTable.Get(-474688653);
			}
		}
		else
		{
			result = StringTable.Get(-474688670);
		}
		return result;
	}

	/// <summary>
	/// Unlike the other faction lookups, this one starts from a localized default, so a faction
	/// outside 0–3 gets that default text instead of null.
	/// </summary>
	public static string GetFactionName(int a)
	{
		string result = Localization.Get(StringTable.Get(-474688709));
		int num = a;
		switch (num)
		{
		case 0:
			result = Localization.Get(StringTable.Get(-474682124));
			break;
		case 2:
			result = Localization.Get(StringTable.Get(-474682150));
			break;
		// Case labels in a C# switch are not checked in order, so 3 still reaches its own case
		// even though it is written after default. Only 1 is handled inside default.
		default:
			if (num == 1)
			{
				result = Localization.Get(StringTable.Get(-474682339));
			}
			break;
		case 3:
			result = Localization.Get(StringTable.Get(-474682144));
			break;
		}
		return result;
	}

	/// <summary>
	/// Faction 0 gives (255,80,255), 1 gives (255,120,0), 2 gives (0,255,110) and 3 gives
	/// (0,190,255), all fully opaque. Unity converts each Color32 implicitly to a Color. Any other
	/// faction stays white.
	/// </summary>
	public static Color GetFactionColor(int a)
	{
		Color white = Color.white;
		int num = a;
		if (num != 0)
		{
			if (num != 2)
			{
				if (num != 1)
				{
					if (num == 3)
					{
						white = new Color32(0, 190, byte.MaxValue, byte.MaxValue);
					}
				}
				else
				{
					white = new Color32(byte.MaxValue, 120, 0, byte.MaxValue);
				}
			}
			else
			{
				white = new Color32(0, byte.MaxValue, 110, byte.MaxValue);
			}
		}
		else
		{
			white = new Color32(byte.MaxValue, 80, byte.MaxValue, byte.MaxValue);
		}
		return white;
	}

	/// <summary>
	/// A faction outside 0–3 gets the default banner string set on the first line, not null.
	/// </summary>
	public static string GetFactionBanner(int a)
	{
		string result = StringTable.Get(-474688756);
		int num = a;
		if (num != 0)
		{
			if (num != 2)
			{
				if (num != 1)
				{
					if (num == 3)
					{
						result = StringTable.Get(-474688548);
					}
				}
				else
				{
					result = StringTable.Get(-474688562);
				}
			}
			else
			{
				result = StringTable.Get(-474688518);
			}
		}
		else
		{
			result = StringTable.Get(-474688751);
		}
		return result;
	}

	/// <summary>
	/// A faction outside 0–3 returns null.
	/// </summary>
	public static string GetFactionIconName(int a)
	{
		string result = null;
		int num = a;
		if (num != 0)
		{
			if (num != 2)
			{
				if (num != 1)
				{
					if (num == 3)
					{
						result = StringTable.Get(-474688386);
					}
				}
				else
				{
					result = StringTable.Get(-474688623);
				}
			}
			else
			{
				result = StringTable.Get(-474688629);
			}
		}
		else
		{
			result = StringTable.Get(-474688605);
		}
		return result;
	}

	/// <summary>
	/// A faction outside 0–3 returns null.
	/// </summary>
	public static string GetFactionBackground(int a)
	{
		string result = null;
		int num = a;
		if (num != 0)
		{
			if (num != 2)
			{
				if (num != 1)
				{
					if (num == 3)
					{
						result = StringTable.Get(-474688491);
					}
				}
				else
				{
					result = StringTable.Get(-474688498);
				}
			}
			else
			{
				result = StringTable.Get(-474688478);
			}
		}
		else
		{
			result = StringTable.Get(-474688444);
		}
		return result;
	}

	/// <summary>
	/// A faction outside 0–3 returns null.
	/// </summary>
	public static string GetFactionBorder(int a)
	{
		string result = null;
		int num = a;
		if (num != 0)
		{
			if (num != 2)
			{
				if (num != 1)
				{
					if (num == 3)
					{
						result = StringTable.Get(-474688372);
					}
				}
				else
				{
					result = StringTable.Get(-474688345);
				}
			}
			else
			{
				result = StringTable.Get(-474688295);
			}
		}
		else
		{
			result = StringTable.Get(-474688271);
		}
		return result;
	}

	/// <summary>
	/// Counts how many reputation thresholds the value has reached. Past the last threshold, the
	/// level keeps growing linearly in steps of that last threshold. Example with thresholds [10,
	/// 50, 100]: 60 gives 2, 100 gives 3, and 350 gives 350/100 + 3 - 1 = 5. Assumes the threshold
	/// array is non-empty.
	/// </summary>
	public static long GetLevelFromPower(long a)
	{
		long num = 0L;
		while (num < (long)GameSettings2.Current.ReputationThresholds.Length && a >= GameSettings2.Current.ReputationThresholds[num])
		{
			num += 1L;
		}
		if (num == (long)GameSettings2.Current.ReputationThresholds.Length && a > GameSettings2.Current.ReputationThresholds[num - 1L])
		{
			// Integer division, so 399 with a last threshold of 100 still gives 3 + 2 = 5.
			num = a / GameSettings2.Current.ReputationThresholds[num - 1L] + (long)GameSettings2.Current.ReputationThresholds.Length - 1L;
		}
		return num;
	}

	/// <summary>
	/// The inverse of GetLevelFromPower. Level 0 or below costs 0 and a level inside the table
	/// reads thresholds[a-1]. Beyond the table it multiplies the last threshold, so with [10, 50,
	/// 100], level 2 gives 50 and level 5 gives 100 * 3 = 300. Feeding 300 back into
	/// GetLevelFromPower gives level 5 again.
	/// </summary>
	public static long GetPowerForLevel(long a)
	{
		long result = 0L;
		if (a > 0L)
		{
			if (a <= (long)GameSettings2.Current.ReputationThresholds.Length)
			{
				result = GameSettings2.Current.ReputationThresholds[a - 1L];
			}
			else
			{
				result = GameSettings2.Current.ReputationThresholds[GameSettings2.Current.ReputationThresholds.Length - 1] * (a - (long)GameSettings2.Current.ReputationThresholds.Length + 1L);
			}
		}
		return result;
	}

	/// <summary>
	/// How exact the number is depends on SpyLevel. Levels up to 2 show only a localized text, 3–5
	/// round the amount with CostTable, 6–8 round it with RefundTable, and 9 and above show the
	/// exact value with a format string.
	/// </summary>
	public string FormatSpyAmount(long a)
	{
		string result = string.Empty;
		if (SpyLevel <= 2)
		{
			result = Localization.Get(StringTable.Get(-474652514));
		}
		else if (SpyLevel <= 5)
		{
			result = string.Format(StringTable.Get(-474635734), GameSettings2.RoundToTier(GameSettings2.Current.CostTable, a));
		}
		else if (SpyLevel <= 8)
		{
			result = string.Format(StringTable.Get(-474635734), GameSettings2.RoundToTier(GameSettings2.Current.RefundTable, a));
		}
		else
		{
			result = a.ToString(StringTable.Get(-474631807));
		}
		return result;
	}

	/// <summary>
	/// Adds to the base a the attribute-20 value times the stack amount of every usable item whose
	/// attribute 21 equals the category b. Example: base 5 plus one stack of amount 2 with
	/// attribute 20 set to 3 gives 11. Marks use category 0, starred reports 1 and starred mails 2.
	/// </summary>
	int AddExtraFromItems(int a, int b)
	{
		List<Item> list = GetUsableItems(21);
		if (list != null)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].Info.GetAttributeValue(21) == b)
				{
					if (list[i].Info.HasAttribute(20))
					{
						a = a + list[i].Info.GetAttributeValue(20) * list[i].Amount;
					}
				}
			}
		}
		return a;
	}

	/// <summary>
	/// Reads through the NotificationSetting property, so the old-bit migration in its getter runs
	/// first.
	/// </summary>
	public bool HasNotificationFlag(int a)
	{
		return (NotificationSetting & a) > 0;
	}

	/// <summary>
	/// A read-modify-write through the property, so the setter raises a change notification.
	/// Example: a setting of 5 with SetNotificationFlag(4, false) becomes 1.
	/// </summary>
	public void SetNotificationFlag(int a, bool b)
	{
		if (b)
		{
			NotificationSetting |= a;
		}
		else
		{
			NotificationSetting &= ~a;
		}
	}

	/// <summary>
	/// Backing field for UserStatsValue, whose setter writes it directly with no change
	/// notification.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private long userStatsValue;

	/// <summary>
	/// Looked up in WorldMap on every read using the player's Id. It can be null, and several
	/// getters below use it without a check.
	/// </summary>
	[Singleton]
	public Continent Continent
	{
		get
		{
			return WorldMap.Current.GetContinentById(Id);
		}
	}

	/// <summary>
	/// Like most keyed properties in this class, the setter hands _SetProperty the change name, the
	/// backing field and the new value.
	/// </summary>
	[StringKey("A")]
	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			_SetProperty<string>(StringTable.Get(-474622391), ref name, value);
		}
	}

	[StringKey("C")]
	public int Faction
	{
		get
		{
			return faction;
		}
		set
		{
			_SetProperty<int>(StringTable.Get(-474636442), ref faction, value);
		}
	}

	[StringKey("D")]
	public long Honor
	{
		get
		{
			return honor;
		}
		set
		{
			_SetProperty<long>(StringTable.Get(-474628072), ref honor, value);
		}
	}

	[StringKey("S16")]
	public long ArenaPoints
	{
		get
		{
			return arenaPoints;
		}
		set
		{
			_SetProperty<long>(StringTable.Get(-474643367), ref arenaPoints, value);
		}
	}

	[StringKey("E")]
	public DateTime[] Buffs
	{
		get
		{
			return buffs;
		}
		set
		{
			_SetProperty<DateTime[]>(StringTable.Get(-474646506), ref buffs, value);
		}
	}

	/// <summary>
	/// Unlike the other setters, this one goes through _SetPropertyAndDispose.
	/// </summary>
	[StringKey("F")]
	public CityBase MainCity
	{
		get
		{
			return mainCity;
		}
		set
		{
			_SetPropertyAndDispose<CityBase>(StringTable.Get(-474647454), ref mainCity, value);
		}
	}

	[StringKey("R")]
	public long Power
	{
		get
		{
			return power;
		}
		set
		{
			_SetProperty<long>(StringTable.Get(-474643746), ref power, value);
		}
	}

	[StringKey("Z")]
	public int UserFlag
	{
		get
		{
			return userFlag;
		}
		set
		{
			_SetProperty<int>(StringTable.Get(-474688843), ref userFlag, value);
		}
	}

	[StringKey("AP")]
	public long UserFlag2
	{
		get
		{
			return userFlag2;
		}
		set
		{
			_SetProperty<long>(StringTable.Get(-474688892), ref userFlag2, value);
		}
	}

	/// <summary>
	/// Each read-only flag here tests one bit of userFlag. The bits are 4, 8, 16, 32, 64, 512 and
	/// 1024 in turn.
	/// </summary>
	[Singleton]
	public bool IsTombstone
	{
		get
		{
			return (userFlag & 4) > 0;
		}
	}

	[Singleton]
	public bool IsDebugAccount
	{
		get
		{
			return (userFlag & 8) > 0;
		}
	}

	[Singleton]
	public bool IsReferred
	{
		get
		{
			return (userFlag & 16) > 0;
		}
	}

	[Singleton]
	public bool IsReferredDevice
	{
		get
		{
			return (userFlag & 32) > 0;
		}
	}

	[Singleton]
	public bool IsDeivceInfoCollected
	{
		get
		{
			return (userFlag & 64) > 0;
		}
	}

	[Singleton]
	public bool IsRatingGiftClaimed
	{
		get
		{
			return (userFlag & 512) > 0;
		}
	}

	[Singleton]
	public bool IsRatingRewardClaimed
	{
		get
		{
			return (userFlag & 1024) > 0;
		}
	}

	/// <summary>
	/// Returns the two bits 8192 and 16384 in place, without shifting them. The result is 0, 8192,
	/// 16384 or 24576, which are the values UserIAP switches on.
	/// </summary>
	[Singleton]
	public int UserShopMode
	{
		get
		{
			return userFlag & 24576;
		}
	}

	/// <summary>
	/// Bit 1 of userFlag2. The setter writes the field directly instead of going through
	/// _SetProperty. -2L clears only bit 0.
	/// </summary>
	[Singleton]
	public bool IsFirstTimeDealOffered
	{
		get
		{
			return (userFlag2 & 1L) > 0L;
		}
		set
		{
			if (value)
			{
				userFlag2 |= 1L;
			}
			else
			{
				userFlag2 &= -2L;
			}
		}
	}

	[Singleton]
	public bool IsArenaFactionSelected
	{
		get
		{
			return (userFlag2 & 4L) > 0L;
		}
	}

	/// <summary>
	/// Loaded from persistent storage the first time it is read. Each non-null assignment replaces
	/// the instance and saves it at once. Assigning null does nothing, so Current cannot be cleared
	/// through this setter.
	/// </summary>
	[Singleton]
	public static Player Current
	{
		get
		{
			if (current == null)
			{
				current = AppEnvironment.LoadPersistent<Player>(StringTable.Get(-474688876));
			}
			return current;
		}
		set
		{
			if (value != null)
			{
				current = value;
				AppEnvironment.SavePersistent<Player>(current, StringTable.Get(-474688876));
			}
		}
	}

	/// <summary>
	/// Starts from the global setting. Shopping is forced off while the profile's Rank in days has
	/// not yet passed since registeredAt, and bit 128 of userFlag turns it back on in every case.
	/// Example: with Rank 3, a player who registered 2 days ago is disabled unless bit 128 is set.
	/// </summary>
	[Singleton]
	public bool ShopDisabled
	{
		get
		{
			bool flag = GameSettings2.Current.ShopDisabled;
			if (ProfileInfo.Current != null && registeredAt.AddDays((double)ProfileInfo.Current.Rank) > ServerClock.GetServerNow())
			{
				flag = true;
			}
			if ((userFlag & 128) > 0)
			{
				flag = false;
			}
			return flag;
		}
	}

	/// <summary>
	/// Bit 8388608 is 1 &lt;&lt; 23 of UserFlag.
	/// </summary>
	[Singleton]
	public bool DisablePendingIAPTransactionCheck
	{
		get
		{
			return (UserFlag & 8388608) > 0;
		}
	}

	/// <summary>
	/// Bit 67108864 is 1 &lt;&lt; 26 of UserFlag.
	/// </summary>
	[Singleton]
	public bool IsAttributionReported
	{
		get
		{
			return (UserFlag & 67108864) > 0;
		}
	}

	/// <summary>
	/// Chooses between the player's continent and the main city's continent when either is near
	/// maintenance. If both are, the main city's continent wins only when both catalog entries
	/// exist and its igl is smaller. Otherwise the player's continent is kept.
	/// </summary>
	[Singleton]
	public Continent ContinentNearMaintenance
	{
		get
		{
			Continent continent = null;
			if (Continent != null && Continent.IsNearMaintenance)
			{
				continent = Continent;
			}
			if (MainCity != null && MainCity.Continent != null && MainCity.Continent.IsNearMaintenance)
			{
				if (continent == null)
				{
					continent = MainCity.Continent;
				}
				else
				{
					MaintenanceInfo info = CatalogData.FindEntry(continent.Id);
					MaintenanceInfo info2 = CatalogData.FindEntry(MainCity.Continent.Id);
					if (info != null && info2 != null && info.igl > info2.igl)
					{
						continent = MainCity.Continent;
					}
				}
			}
			return continent;
		}
	}

	/// <summary>
	/// Same choice as ContinentNearMaintenance, but for continents under maintenance. Here the main
	/// city's continent wins when its igm is larger.
	/// </summary>
	[Singleton]
	public Continent ContinentUnderMaintenance
	{
		get
		{
			Continent continent = null;
			if (Continent != null && Continent.IsUnderMaintenance)
			{
				continent = Continent;
			}
			if (MainCity != null && MainCity.Continent != null && MainCity.Continent.IsUnderMaintenance)
			{
				if (continent == null)
				{
					continent = MainCity.Continent;
				}
				else
				{
					MaintenanceInfo info = CatalogData.FindEntry(continent.Id);
					MaintenanceInfo info2 = CatalogData.FindEntry(MainCity.Continent.Id);
					if (info != null && info2 != null && info.igm < info2.igm)
					{
						continent = MainCity.Continent;
					}
				}
			}
			return continent;
		}
	}

	/// <summary>
	/// A drop in gems is tracked before the field changes. For example, going from 100 to 70 tracks
	/// 30. Increases are not tracked, and neither are negative new values.
	/// </summary>
	[StringKey("B")]
	public long Gem
	{
		get
		{
			return gem;
		}
		set
		{
			if (0L <= value && value < gem)
			{
				AnalyticsTracker2.GetInstance().TrackValue(gem - value);
			}
			_SetProperty<long>(StringTable.Get(-474628465), ref gem, value);
		}
	}

	/// <summary>
	/// Requires the continent details to schedule the current faction ahead, a non-empty url, and
	/// an unclaimed one-time gift for this faction's section. Continent itself is not null-checked
	/// here.
	/// </summary>
	[Singleton]
	public bool IsFactionSwitchGiftAvailable
	{
		get
		{
			bool result = false;
			if (Continent.Details != null && Continent.Details.IsScheduledAhead(Faction) && !string.IsNullOrEmpty(Continent.Details.url) && Gifts != null && !Gifts.HasClaimedOneTimeGift(Continent.GetSectionId(Faction)))
			{
				result = true;
			}
			return result;
		}
	}

	[Singleton]
	public string FactionName
	{
		get
		{
			return GetFactionName(faction);
		}
	}

	[Singleton]
	public string FactionIcon
	{
		get
		{
			return GetFactionIconName(faction);
		}
	}

	[Singleton]
	public string FactionSymbol
	{
		get
		{
			return GetFactionSymbol(faction);
		}
	}

	/// <summary>
	/// Reading returns a snapshot array. Assigning replaces the whole list, and sorting runs only
	/// when the new array is not null.
	/// </summary>
	[StringKey("AA")]
	public Item[] ItemArray
	{
		get
		{
			return itemList.ToArray();
		}
		set
		{
			itemList.Clear();
			if (value != null)
			{
				itemList.AddRange(value);
				SortItems();
			}
		}
	}

	[StringKey("K")]
	public DateTime[] BuffCooldown
	{
		get
		{
			return buffCooldown;
		}
		set
		{
			_SetProperty<DateTime[]>(StringTable.Get(-474688150), ref buffCooldown, value);
		}
	}

	[StringKey("L")]
	public DateTime[] BuffStartTime
	{
		get
		{
			return buffStartTime;
		}
		set
		{
			_SetProperty<DateTime[]>(StringTable.Get(-474688135), ref buffStartTime, value);
		}
	}

	[StringKey("M")]
	public long VIPScore
	{
		get
		{
			return vipScore;
		}
		set
		{
			_SetProperty<long>(StringTable.Get(-474688179), ref vipScore, value);
		}
	}

	[StringKey("N")]
	public GuildInfo GuildInfo
	{
		get
		{
			return guildInfo;
		}
		set
		{
			// Leaving a guild, that is setting this to null, also clears the guild chat origin.
			_SetProperty<GuildInfo>(StringTable.Get(-474626695), ref guildInfo, value);
			if (guildInfo == null)
			{
				ChatMessage.GuildChatOrigin.Clear();
			}
		}
	}

	[StringKey("O")]
	public int Portrait
	{
		get
		{
			return portrait;
		}
		set
		{
			_SetProperty<int>(StringTable.Get(-474633062), ref portrait, value);
		}
	}

	[Singleton]
	public string PortraitPrefab
	{
		get
		{
			return GetPortraitPath(portrait, portraitId);
		}
	}

	/// <summary>
	/// With no id string, the path is built from the number; with an id string, it comes from
	/// TextTable. If the result is not an available resource, a fixed fallback path is returned.
	/// </summary>
	public static string GetPortraitPath(int a, string b)
	{
		string text;
		if (string.IsNullOrEmpty(b))
		{
			text = string.Format(StringTable.Get(-474688164), (object)a);
		}
		else
		{
			text = TextTable.LookupText(b);
		}
		string text2 = text;
		if (!ResourceHelper.IsResourceAvailable(text2))
		{
			text2 = StringTable.Get(-474688219);
		}
		return text2;
	}

	[StringKey("AL")]
	public string PortraitID
	{
		get
		{
			return portraitId;
		}
		set
		{
			_SetProperty<string>(StringTable.Get(-474646527), ref portraitId, value);
			// Raises the same change name as the Portrait setter, so anything watching Portrait or
			// PortraitPrefab also reacts to an ID change.
			_NotifyPropertyChanged(StringTable.Get(-474633062));
		}
	}

	[StringKey("P")]
	public Guild CurrentGuild
	{
		get
		{
			return currentGuild;
		}
		// When either the old or the new value is null, the reference is replaced. With the same
		// guild Id, the existing object is updated in place through Assign, so references already
		// held stay current. With a different Id, the new value is only logged and not stored.
		// Gift counts are refreshed in every case.
		set
		{
			if (currentGuild == null || value == null)
			{
				_SetProperty<Guild>(StringTable.Get(-474681512), ref currentGuild, value);
			}
			else if (currentGuild.Id == value.Id)
			{
				currentGuild.Assign(value);
			}
			else
			{
				DebugLog.Write(StringTable.Get(-474688244), new object[]
				{
					CurrentGuild.Id,
					value.Id
				});
			}
			RefreshGiftCounts();
		}
	}

	[StringKey("Q")]
	public int InviteCount
	{
		get
		{
			return inviteCount;
		}
		set
		{
			_SetProperty<int>(StringTable.Get(-474663155), ref inviteCount, value);
		}
	}

	/// <summary>
	/// Adds up the main city's total inventory, the power of every technology with a level above 0,
	/// and the hero's level power. When the total changes, a level-up notice is queued 1 second
	/// later if the level rose. That notice is skipped when the old power was 0, as on the first
	/// calculation. Requires MainCity and MainHero to be set.
	/// </summary>
	public long RecalculatePower()
	{
		long num = MainCity.GetTotalInventory();
		foreach (BuildingSlot slot in Technologies)
		{
			if (slot.Level > 0)
			{
				num += (long)slot.Info.bonus.Power;
			}
		}
		num += MainHero.LevelInfo.Power;
		if (num != power)
		{
			if (power != 0L)
			{
				PowerContext context = new PowerContext();
				int num2 = ComputeLevel(power);
				context.Power2 = ComputeLevel(num);
				if (num2 < context.Power2)
				{
					UpdateManager.BeginInvoke(new Action(context.ShowLevelUp), 1f);
				}
			}
			// The field is stored after the old value has been read for the level comparison
			// above; swapping these steps would compare the new power with itself.
			_SetProperty<long>(StringTable.Get(-474643746), ref power, num);
			// Outside the tutorial, the server is told about the change 3 seconds later through a
			// cached static delegate.
			if (!Continent.IsTutorial)
			{
				if (sendPlayerActionCallback == null)
				{
					sendPlayerActionCallback = new Action(SendPlayerAction);
				}
				UpdateManager.BeginInvoke(sendPlayerActionCallback, 3f);
			}
		}
		return num;
	}

	[StringKey("S")]
	public string Message
	{
		get
		{
			return message;
		}
		set
		{
			_SetProperty<string>(StringTable.Get(-474624448), ref message, value);
		}
	}

	[StringKey("T")]
	public BuildingSlot[] Technologies
	{
		get
		{
			// Each read pads or trims the list through EnsureSlots to the number of formations,
			// giving a new array. Writing to that array does not change technologyList.
			return BuildingSlot.EnsureSlots(technologyList.ToArray(), UnitLayoutData.Current.Formations.Length);
		}
		set
		{
			technologyList.Clear();
			if (value != null)
			{
				technologyList.AddRange(value);
			}
		}
	}

	[StringKey("U")]
	public int[] Bonus
	{
		get
		{
			return bonus;
		}
		set
		{
			_SetProperty<int[]>(StringTable.Get(-474632219), ref bonus, value);
		}
	}

	/// <summary>
	/// Bonus slot 23 drives the tiers in FormatSpyAmount.
	/// </summary>
	[Singleton]
	public int SpyLevel
	{
		get
		{
			return CityBonus.GetBonusLevel(23, Bonus);
		}
	}

	[StringKey("V")]
	public string Title
	{
		get
		{
			return title;
		}
		set
		{
			_SetProperty<string>(StringTable.Get(-474642339), ref title, value);
		}
	}

	/// <summary>
	/// True for either of two fixed title strings.
	/// </summary>
	[Singleton]
	public bool IsEmperor
	{
		get
		{
			return Title == StringTable.Get(-474682700) || Title == StringTable.Get(-474682728);
		}
	}

	[StringKey("AM")]
	public DateTime TitleExpiration
	{
		get
		{
			return titleExpiration;
		}
		set
		{
			_SetProperty<DateTime>(StringTable.Get(-474646302), ref titleExpiration, value);
		}
	}

	[StringKey("W")]
	public long UserStatsValue
	{
		get
		{
			return userStatsValue;
		}
		set
		{
			userStatsValue = value;
		}
	}

	/// <summary>
	/// Reading migrates an old flag. If bit 2 is set, it is cleared and bits 64 and 128 are set, so
	/// 2 becomes 192 and 3 becomes 193. The migration writes the field directly without a
	/// notification.
	/// </summary>
	[StringKey("X")]
	public int NotificationSetting
	{
		get
		{
			if ((notificationSetting & 2) > 0)
			{
				// -3 has every bit set except the one worth 2.
				notificationSetting &= -3;
				notificationSetting |= 64;
				notificationSetting |= 128;
			}
			return notificationSetting;
		}
		set
		{
			_SetProperty<int>(StringTable.Get(-474626391), ref notificationSetting, value);
		}
	}

	[Singleton]
	public bool IsGuildHelpAvailable
	{
		get
		{
			// Requires guild membership and notification bit 32 to be clear.
			return GuildInfo != null && !HasNotificationFlag(32);
		}
	}

	[StringKey("Y")]
	public PlayerGiftData Gifts
	{
		// Created empty when first read, so this getter never returns null. That lets the count
		// properties below use Gifts without checks.
		get
		{
			if (gifts == null)
			{
				gifts = new PlayerGiftData();
			}
			return gifts;
		}
		set
		{
			_SetProperty<PlayerGiftData>(StringTable.Get(-474637090), ref gifts, value);
			RefreshGiftCounts();
		}
	}

	/// <summary>
	/// The Max properties add the gift extras to the base setting. The TotalExtra properties add
	/// item bonuses to the same gift extras through AddExtraFromItems.
	/// </summary>
	[Singleton]
	public int MaxMarks
	{
		get
		{
			return GameSettings2.Current.NotificationLimit + Gifts.ExtraMarks;
		}
	}

	[Singleton]
	public int TotalExtraMarks
	{
		get
		{
			return AddExtraFromItems(Gifts.ExtraMarks, 0);
		}
	}

	[Singleton]
	public int MaxStarredMails
	{
		get
		{
			return GameSettings2.Current.BatchSize + Gifts.ExtraStarredMails;
		}
	}

	[Singleton]
	public int TotalExtraStarredMails
	{
		get
		{
			return AddExtraFromItems(Gifts.ExtraStarredMails, 2);
		}
	}

	[Singleton]
	public int MaxStarredReports
	{
		get
		{
			return GameSettings2.Current.BatchSize + Gifts.ExtraStarredReports;
		}
	}

	[Singleton]
	public int TotalExtraStarredReports
	{
		get
		{
			return AddExtraFromItems(Gifts.ExtraStarredReports, 1);
		}
	}

	[StringKey("AC")]
	public int[] BuffBonus
	{
		get
		{
			return buffBonus;
		}
		set
		{
			_SetProperty<int[]>(StringTable.Get(-474688052), ref buffBonus, value);
		}
	}

	[StringKey("AG")]
	public string[] ReferredUsers
	{
		get
		{
			return referredUsers;
		}
		set
		{
			_SetProperty<string[]>(StringTable.Get(-474644539), ref referredUsers, value);
		}
	}

	[Singleton]
	public int ReferredUserCount
	{
		get
		{
			int result;
			if (referredUsers != null)
			{
				result = referredUsers.Length;
			}
			else
			{
				result = 0;
			}
			return result;
		}
	}

	/// <summary>
	/// Copies the current array and appends a only if it is not already there. It then assigns a
	/// new array so the setter raises a notification. A duplicate changes nothing and raises no
	/// notification.
	/// </summary>
	public void AddReferredUser(string a)
	{
		List<string> list = new List<string>();
		if (ReferredUsers != null)
		{
			list.AddRange(ReferredUsers);
		}
		if (!list.Contains(a))
		{
			list.Add(a);
			ReferredUsers = list.ToArray();
		}
	}

	[StringKey("AH")]
	public DateTime ChatBan
	{
		get
		{
			return chatBan;
		}
		set
		{
			_SetProperty<DateTime>(StringTable.Get(-474658477), ref chatBan, value);
		}
	}

	public bool IsChatBanned
	{
		get
		{
			// Banned only while the ban time is strictly later than server now.
			return chatBan > ServerClock.GetServerNow();
		}
	}

	[StringKey("AI")]
	public QuestLog Quests
	{
		get
		{
			return quests;
		}
		set
		{
			_SetProperty<QuestLog>(StringTable.Get(-474671756), ref quests, value);
			// The notify count is recounted whenever the quest log is replaced.
			RefreshQuestNotifyCount();
		}
	}

	[Singleton]
	public bool HasQuests
	{
		get
		{
			return Quests != null && Quests.Quests != null && Quests.Quests.Length > 0;
		}
	}

	[StringKey("AJ")]
	public string GameCenterID
	{
		get
		{
			return gameCenterId;
		}
		set
		{
			_SetProperty<string>(StringTable.Get(-474688036), ref gameCenterId, value);
		}
	}

	[StringKey("AK")]
	public Troop[][] TroopSet
	{
		// Reading ensures at least 3 slots. Existing entries are copied into a new array, and
		// longer arrays are left as they are. The resize writes the field without a notification.
		get
		{
			if (troopSet == null)
			{
				troopSet = new Troop[3][];
			}
			if (troopSet.Length < 3)
			{
				Troop[][] array = new Troop[3][];
				for (int i = 0; i < troopSet.Length; i++)
				{
					array[i] = troopSet[i];
				}
				troopSet = array;
			}
			return troopSet;
		}
		set
		{
			_SetProperty<Troop[][]>(StringTable.Get(-474688093), ref troopSet, value);
		}
	}

	/// <summary>
	/// An index at or past the end returns null instead of throwing.
	/// </summary>
	public Troop[] GetTroops(int a)
	{
		Troop[] result = null;
		if (a < TroopSet.Length)
		{
			result = TroopSet[a];
		}
		return result;
	}

	/// <summary>
	/// Writes into the existing array without calling the setter, then raises the TroopSet
	/// notification directly. An index at or past the end is ignored.
	/// </summary>
	public void SetTroops(int a, Troop[] b)
	{
		if (a < TroopSet.Length)
		{
			TroopSet[a] = b;
			_NotifyPropertyChanged(StringTable.Get(-474688093));
		}
	}

	[StringKey("AN")]
	public CityData MainHero
	{
		get
		{
			return mainHero;
		}
		set
		{
			_SetProperty<CityData>(StringTable.Get(-474688078), ref mainHero, value);
		}
	}

	[StringKey("AO")]
	public DateTime LastGuildDonation
	{
		get
		{
			return lastGuildDonation;
		}
		set
		{
			_SetProperty<DateTime>(StringTable.Get(-474688115), ref lastGuildDonation, value);
		}
	}

	[StringKey("AQ")]
	public int OriginFaction
	{
		get
		{
			int result;
			// -1 means no separate origin, so the current Faction is returned.
			if (originFaction != -1)
			{
				result = originFaction;
			}
			else
			{
				result = Faction;
			}
			return result;
		}
		set
		{
			_SetProperty<int>(StringTable.Get(-474683498), ref originFaction, value);
		}
	}

	[StringKey("AR")]
	public string ArenaSignupDate
	{
		get
		{
			return arenaSignupDate;
		}
		set
		{
			_SetProperty<string>(StringTable.Get(-474683270), ref arenaSignupDate, value);
		}
	}

	[StringKey("AX")]
	public ChatMessageData[] Medals
	{
		get
		{
			return medals;
		}
		set
		{
			_SetProperty<ChatMessageData[]>(StringTable.Get(-474643471), ref medals, value);
		}
	}

	[Singleton]
	public bool IsArenaSignedUp
	{
		get
		{
			return !string.IsNullOrEmpty(ArenaSignupDate);
		}
	}

	/// <summary>
	/// Seconds from server now until the signup date, floored at 0. A date that fails to parse
	/// yields 0.
	/// </summary>
	[Singleton]
	public float ArenaSignupTime
	{
		get
		{
			float num = 0f;
			if (!string.IsNullOrEmpty(ArenaSignupDate))
			{
				try
				{
					num = (float)Math.Max(0.0, (JsonHelper.GetInstance().ParseDateTime(ArenaSignupDate) - ServerClock.GetServerNow()).TotalSeconds);
				}
				catch
				{
					num = 0f;
				}
			}
			return num;
		}
	}

	/// <summary>
	/// The mirror of ArenaSignupTime: seconds since the signup date, floored at 0, and 0 on a parse
	/// failure.
	/// </summary>
	[Singleton]
	public float ElapsedArenaTime
	{
		get
		{
			float num = 0f;
			if (!string.IsNullOrEmpty(ArenaSignupDate))
			{
				try
				{
					num = (float)Math.Max(0.0, (ServerClock.GetServerNow() - JsonHelper.GetInstance().ParseDateTime(ArenaSignupDate)).TotalSeconds);
				}
				catch
				{
					num = 0f;
				}
			}
			return num;
		}
	}

	/// <summary>
	/// When selection is enabled, the arena continent's own timer is used if it is open. Otherwise
	/// it uses what remains of WeekLengthSeconds since signup, floored at 0.
	/// </summary>
	[Singleton]
	public float ArenaFactionSelectionTime
	{
		get
		{
			float result = 0f;
			if (IsArenaFactionSelectionEnabled)
			{
				Continent continent = WorldMap.Current.FindContinent(Continent.Details.jpf);
				if (continent != null && continent.IsArenaFactionSelectionOpen)
				{
					result = continent.ArenaFactionSelectionTime;
				}
				else
				{
					result = Math.Max(0f, GameSettings2.Current.WeekLengthSeconds - ElapsedArenaTime);
				}
			}
			return result;
		}
	}

	/// <summary>
	/// The continent must name an arena (jpj not -1 and jpf non-empty). A player who has signed up
	/// may still sign up only while the signup date is in the future; one who has not may always
	/// sign up.
	/// </summary>
	[Singleton]
	public bool IsArenaSignupEnabled
	{
		get
		{
			bool result = false;
			Continent continent = Continent;
			if (continent.Details != null && continent.Details.jpj != -1 && !string.IsNullOrEmpty(continent.Details.jpf))
			{
				if (IsArenaSignedUp)
				{
					result = (ArenaSignupTime > 0f);
				}
				else
				{
					result = true;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Every condition must hold: no faction chosen yet, arena details present, signed up, no
	/// guild, the main city already on the arena continent, and less than a week since signup. The
	/// arena continent must then be open for selection, or the city hall level must be at most
	/// MaxRetries.
	/// </summary>
	[Singleton]
	public bool IsArenaFactionSelectionEnabled
	{
		get
		{
			bool result = false;
			if (!IsArenaFactionSelected)
			{
				Continent continent = Continent;
				if (continent.Details != null && continent.Details.jpj != -1 && !string.IsNullOrEmpty(continent.Details.jpf) && IsArenaSignedUp && GuildInfo == null && MainCity.Continent.Id == continent.Details.jpf && ElapsedArenaTime < GameSettings2.Current.WeekLengthSeconds)
				{
					Continent continent2 = WorldMap.Current.FindContinent(continent.Details.jpf);
					if (continent2 != null)
					{
						result = (continent2.IsArenaFactionSelectionOpen || MainCity.CityHall.Level <= GameSettings2.Current.MaxRetries);
					}
				}
			}
			return result;
		}
	}

	/// <summary>
	/// True when the main city sits on a different continent and that continent's Id is the jpf of
	/// the player's continent.
	/// </summary>
	[Singleton]
	public bool IsInsideArena
	{
		get
		{
			bool result = false;
			Continent continent = Continent;
			if (MainCity != null)
			{
				Continent continent2 = MainCity.Continent;
				if (continent != null && continent2 != null && continent.Id != continent2.Id)
				{
					result = (continent.Details != null && continent.Details.jpf == continent2.Id);
				}
			}
			return result;
		}
	}

	[Singleton]
	public Continent CurrentContinent
	{
		get
		{
			Continent continent = Continent;
			if (IsInsideArena)
			{
				// Inside the arena, the main city's continent is the current one.
				continent = MainCity.Continent;
			}
			return continent;
		}
	}

	/// <summary>
	/// Ready once PollIntervalSeconds have passed since the last donation. That time moves later to
	/// this member's LastJoin plus DailyCapSeconds if that is later. Only the first member entry
	/// matching Id is used.
	/// </summary>
	[Singleton]
	public DateTime GuildDonationReady
	{
		get
		{
			DateTime dateTime = LastGuildDonation.AddSeconds((double)GameSettings2.Current.PollIntervalSeconds);
			if (CurrentGuild != null)
			{
				for (int i = 0; i < CurrentGuild.members.Count; i++)
				{
					if (CurrentGuild.members[i].UserId == Id)
					{
						DateTime dateTime2 = CurrentGuild.members[i].LastJoin.AddSeconds((double)GameSettings2.Current.DailyCapSeconds);
						if (dateTime < dateTime2)
						{
							dateTime = dateTime2;
						}
						break;
					}
				}
			}
			return dateTime;
		}
	}

	/// <summary>
	/// The number of whole poll intervals since the last donation, clamped to between 0 and
	/// MaxNotifications. Example: a 3600 s interval and 2.5 hours elapsed give 2.
	/// </summary>
	[Singleton]
	public int GuildDonationCap
	{
		get
		{
			return Math.Max(0, Math.Min(GameSettings2.Current.MaxNotifications, (int)((ServerClock.GetServerNow() - LastGuildDonation).TotalSeconds / (double)GameSettings2.Current.PollIntervalSeconds)));
		}
	}

	[Singleton]
	public int QuestNotifyCount
	{
		get
		{
			return questNotifyCount;
		}
	}

	/// <summary>
	/// Counts quests that are completed or available to start. A null log leaves the stored count
	/// unchanged. The log's Quests array is assumed to be non-null.
	/// </summary>
	void RefreshQuestNotifyCount()
	{
		if (quests != null)
		{
			int num = 0;
			for (int i = 0; i < quests.Quests.Length; i++)
			{
				if (quests.Quests[i].IsCompleted)
				{
					num++;
				}
				else if (QuestProgress2.Current.IsQuestAvailable(quests.Quests[i]))
				{
					num++;
				}
			}
			_SetProperty<int>(StringTable.Get(-474681350), ref questNotifyCount, num);
		}
	}

	[Singleton]
	public bool IsGiftPassEnabled
	{
		get
		{
			return (userFlag & 1) > 0;
		}
	}

	[Singleton]
	public int FriendGiftCount
	{
		// Each of these count getters runs RefreshGiftCounts first, so reading one can raise
		// change notifications.
		get
		{
			RefreshGiftCounts();
			return friendGiftCount;
		}
	}

	[Singleton]
	public int GuildGiftCount
	{
		get
		{
			RefreshGiftCounts();
			return guildGiftCount;
		}
	}

	[Singleton]
	public int ReferralGiftCount
	{
		get
		{
			RefreshGiftCounts();
			return referralGiftCount;
		}
	}

	[Singleton]
	public int GiftCount
	{
		get
		{
			RefreshGiftCounts();
			return giftCount;
		}
	}

	/// <summary>
	/// Friend gifts are counted only when the player is in a guild. Guild gifts count only when
	/// they are not expired and have no matching Id in GuildGiftState. Referral rewards are counted
	/// in every case but are left out of the total. Example: 4 guild gifts with 1 expired and 1
	/// already in the state, plus 3 friend gifts, give a guild count of 2 and a total of 5.
	/// </summary>
	public void RefreshGiftCounts()
	{
		int num;
		int num2 = num = 0;
		if (CurrentGuild != null)
		{
			if (Gifts.FriendGift != null)
			{
				num += Gifts.FriendGift.Length;
			}
			if (CurrentGuild.Gifts != null)
			{
				int i = 0;
				while (i < CurrentGuild.Gifts.Length)
				{
					if (!CurrentGuild.Gifts[i].IsExpired)
					{
						bool flag = false;
						if (Gifts.GuildGiftState != null)
						{
							int j = 0;
							while (j < Gifts.GuildGiftState.Length)
							{
								if (Gifts.GuildGiftState[j].Id == CurrentGuild.Gifts[i].Id)
								{
									flag = true;
									break;
								}
								j++;
							}
						}
						if (!flag)
						{
							num2++;
						}
					}
					i++;
				}
			}
		}
		string a = StringTable.Get(-474681540);
		int val;
		if (Gifts.ReferralRewards != null)
		{
			val = Gifts.ReferralRewards.Length;
		}
		else
		{
			val = 0;
		}
		_SetProperty<int>(a, ref referralGiftCount, val);
		_SetProperty<int>(StringTable.Get(-474688107), ref guildGiftCount, num2);
		_SetProperty<int>(StringTable.Get(-474687874), ref friendGiftCount, num);
		_SetProperty<int>(StringTable.Get(-474643518), ref giftCount, num + num2);
	}

	[Singleton]
	public bool IsSelected
	{
		get
		{
			return isSelected;
		}
		set
		{
			_SetProperty<bool>(StringTable.Get(-474680665), ref isSelected, value);
		}
	}

	[Singleton]
	public int UserIAP
	{
		get
		{
			// Starts from the profile Level, or 0 without a profile.
			int num;
			if (ProfileInfo.Current != null)
			{
				num = ProfileInfo.Current.Level;
			}
			else
			{
				num = 0;
			}
			int result = num;
			// The shop mode overrides it: 8192 gives 0, 16384 gives 2 and 24576 gives 1. A mode of
			// 0 keeps the profile value.
			switch (UserShopMode)
			{
			case 8192:
				result = 0;
				break;
			case 16384:
				result = 2;
				break;
			case 24576:
				result = 1;
				break;
			}
			return result;
		}
	}

	[Singleton]
	public bool ShouldUpdatePayPal
	{
		get
		{
			bool result = false;
			switch (UserIAP)
			{
			case 1:
			case 2:
				result = true;
				break;
			}
			return result;
		}
	}

	[Singleton]
	public bool IsPayPalEnabled
	{
		get
		{
			// Modes 1 and 2 also need the PayPal setting to be selected. Every other value gives
			// false.
			bool result = false;
			switch (UserIAP)
			{
			case 0:
				result = false;
				break;
			case 1:
			case 2:
				result = GameSettings.IsPayPalSelected;
				break;
			}
			return result;
		}
	}

	[Singleton]
	public BuildingSlot TechnologyInResearch
	{
		get
		{
			// Returns the first technology marked as researching, or null.
			BuildingSlot result = null;
			BuildingSlot[] technologies = Technologies;
			if (technologies != null)
			{
				for (int i = 0; i < technologies.Length; i++)
				{
					if (technologies[i].IsResearching)
					{
						result = technologies[i];
						break;
					}
				}
			}
			return result;
		}
	}

	[Singleton]
	public bool IsLevelEligibleForReferral
	{
		get
		{
			bool result = false;
			// The cap is either on city hall level or on player level, depending on the setting.
			if (GameSettings2.Current.EnableCityLevelAsReferralCodeCap)
			{
				result = (MainCity.CityHall.Level <= GameSettings2.Current.MaxDiscountTiers);
			}
			else
			{
				result = (Level <= GameSettings2.Current.MaxAllianceInvites);
			}
			return result;
		}
	}

	/// <summary>
	/// Based on the BaseTimes tiers, which is a separate table from the ReputationThresholds used
	/// by GetLevelFromPower.
	/// </summary>
	[Singleton]
	public int Level
	{
		get
		{
			return ComputeLevel(Power);
		}
	}

	[Singleton]
	public long CurrentLevelPower
	{
		get
		{
			return ComputeLevelPower(Level);
		}
	}

	[Singleton]
	public long NextLevelPower
	{
		get
		{
			return ComputeLevelPower(Level + 1);
		}
	}

	public static int ComputeLevel(long a)
	{
		return GameSettings2.FindTierIndex(GameSettings2.Current.BaseTimes, a);
	}

	public static long ComputeLevelPower(int a)
	{
		return GameSettings2.GetTierValue(GameSettings2.Current.BaseTimes, a);
	}

	[Singleton]
	public float Speed
	{
		get
		{
			// Base speed scaled by bonus slot 19. Example: base 1.0 with a bonus of 0.25 gives
			// 1.25.
			return GameSettings2.Current.AnimationSpeed * (1f + CityBonus.GetBonusValue(19, Bonus));
		}
	}

	[Singleton]
	public float SpySpeed
	{
		get
		{
			return GameSettings2.Current.ScaleDefault * (1f + CityBonus.GetBonusValue(18, Bonus));
		}
	}

	/// <summary>
	/// When c is true, the speed is multiplied by DoubleTapSeconds. The second speed passed on is
	/// that speed divided by LongPressSeconds. The start time is UtcNow, and only the duration of
	/// the resulting waypoints is returned.
	/// </summary>
	public TimeSpan GetTravelTime(MapPoint a, MapPoint b, bool c)
	{
		float speed = Speed;
		float num;
		if (c)
		{
			num = GameSettings2.Current.DoubleTapSeconds;
		}
		else
		{
			num = 1f;
		}
		float num2 = speed * num;
		return WayPoint.GetDuration(WayPoint.CalculateWayPoints(a, b, DateTime.UtcNow, num2, num2 / GameSettings2.Current.LongPressSeconds, GameSettings2.Current.ConcurrentDownloads));
	}

	public TimeSpan GetRoundTripTime(MapPoint a, MapPoint b)
	{
		// The same approach as GetTravelTime, using SpySpeed and a round trip.
		return WayPoint.GetDuration(WayPoint.CalculateRoundTrip(a, b, DateTime.UtcNow, SpySpeed, SpySpeed / GameSettings2.Current.LongPressSeconds, GameSettings2.Current.MaxRetryAttempts));
	}

	[Singleton]
	public string FactionRecruitChannel
	{
		get
		{
			return string.Format(StringTable.Get(-474687936), Continent.Id, Faction);
		}
	}

	[Singleton]
	public ReportInbox Report
	{
		get
		{
			// The first check skips the lock on later reads, and the second check inside the lock
			// keeps two threads from both creating the inbox. Mail, Marks and Counts below use the
			// same pattern.
			if (report == null)
			{
				object obj = this;
				lock (obj)
				{
					if (report == null)
					{
						report = ReportInbox.GetInstance();
					}
				}
			}
			return report;
		}
	}

	[Singleton]
	public long AvailableTroopCount
	{
		// Troops in the city, wounded troops and army units away from home as counted by the
		// report. A missing city or report adds 0.
		get
		{
			long num;
			if (MainCity != null)
			{
				num = MainCity.TotalTroopCount + MainCity.TotalWoundedTroop;
			}
			else
			{
				num = 0L;
			}
			long num2;
			if (Report != null)
			{
				num2 = Report.OwnedArmyUnitCount;
			}
			else
			{
				num2 = 0L;
			}
			return num + num2;
		}
	}

	[Singleton]
	public long AvailableTroopSpace
	{
		get
		{
			long num;
			if (MainCity != null)
			{
				num = MainCity.TotalTroopSpace + MainCity.TotalWoundedTroopSpace;
			}
			else
			{
				num = 0L;
			}
			long num2;
			if (Report != null)
			{
				num2 = Report.OwnedArmyUnitSpace;
			}
			else
			{
				num2 = 0L;
			}
			return num + num2;
		}
	}

	[Singleton]
	public MailBox Mail
	{
		get
		{
			if (mail == null)
			{
				object obj = this;
				lock (obj)
				{
					if (mail == null)
					{
						mail = MailBox.GetInstance();
					}
				}
			}
			return mail;
		}
	}

	[Singleton]
	public MarkCollection Marks
	{
		get
		{
			if (marks == null)
			{
				object obj = this;
				lock (obj)
				{
					if (marks == null)
					{
						marks = MarkCollection.Load();
					}
				}
			}
			return marks;
		}
	}

	[Singleton]
	public NotificationCounter Counts
	{
		get
		{
			if (counts == null)
			{
				object obj = this;
				lock (obj)
				{
					if (counts == null)
					{
						counts = new NotificationCounter(this);
					}
				}
			}
			return counts;
		}
	}

	[Singleton]
	public int UnreadBlogs
	{
		get
		{
			RefreshUnreadBlogs();
			return unreadBlogs;
		}
	}

	/// <summary>
	/// Counts blog entries stamped later than the last read time stored in Gifts. A missing blog
	/// gives 0.
	/// </summary>
	public void RefreshUnreadBlogs()
	{
		int num = 0;
		RecordBundle blog = BlogInfo.Current.Blog;
		if (blog != null && blog.Times != null)
		{
			for (int i = 0; i < blog.Times.Length; i++)
			{
				if (blog.Times[i] > Gifts.LastBlogRead)
				{
					num++;
				}
			}
		}
		_SetProperty<int>(StringTable.Get(-474681596), ref unreadBlogs, num);
	}

	[Singleton]
	public bool IsRatingAvaiable
	{
		get
		{
			bool result = false;
			// Needs rating enabled on the profile and more than WeekdayCount days since
			// registration. After that it stays true until both the gift and the reward flags are
			// claimed. ProfileInfo.Current is not null-checked.
			if (ProfileInfo.Current.IsRatingEnabled && (ServerClock.GetServerNow() - registeredAt).TotalDays > (double)GameSettings2.Current.WeekdayCount)
			{
				result = (!IsRatingGiftClaimed || !IsRatingRewardClaimed);
			}
			return result;
		}
	}

	[Singleton]
	public bool IsEligibleForRelocation
	{
		get
		{
			// Needs at least one item of type 93 and a city hall level no higher than
			// MaxSelectedUnits.
			return CountItems(93) > 0 && MainCity.CityHall.Level <= GameSettings2.Current.MaxSelectedUnits;
		}
	}

	/// <summary>
	/// Shows a confirmation dialog whose text is formatted with a. Choosing the first button adds b
	/// to ignoredUsers through MessageContext.OnConfirmed.
	/// </summary>
	public void PromptSendMessage(string a, string b)
	{
		MessageContext context = new MessageContext();
		context.Text = b;
		context.Subject = a;
		context.Owner = this;
		ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.Get(-474687958)), TextHelper.FormatLocalized(StringTable.Get(-474687949), new object[]
		{
			context.Subject
		})).AddSelectionHandler(new ConfirmDialog2.DialogCallback(context.OnConfirmed));
	}

	/// <summary>
	/// b is removed from the local list before the server request, so IsUserIgnored changes at
	/// once. The message shown is formatted with a.
	/// </summary>
	public void RemoveIgnoredUser(string a, string b)
	{
		ignoredUsers.Remove(b);
		new UnignoreUserExchange().WithRequest(new AccountRequestBody
		{
			Session = b
		});
		MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474687975)), a));
	}

	public bool IsUserIgnored(string a)
	{
		return ignoredUsers.Contains(a);
	}

	public UnitData GetTile(int a, int b = 0)
	{
		// A level below 1 means the level is looked up from the player's Bonus array.
		if (b < 1)
		{
			b = LevelTable2.Current.GetLevelValue(a, Bonus);
		}
		return LevelTable2.Current.GetLevel(a, b);
	}

	public bool IsSameGuild(Guild a)
	{
		// a must not be null.
		return GuildInfo != null && GuildInfo.GuildID == a.Id;
	}

	public bool IsSameGuildAsLord(LordInfo a)
	{
		return GuildInfo != null && a.GuildInfo != null && GuildInfo.GuildID == a.GuildInfo.GuildID;
	}

	public bool HasGuildPermission(int a)
	{
		bool result = false;
		// GuildRank indexes a permission bitmask in ServerConfig, and a rank outside the array
		// gives false. Example: ids[2] = 6 with a = 4 gives true.
		if (GuildInfo != null && 0 <= GuildInfo.GuildRank && GuildInfo.GuildRank < ServerConfig.Current.ids.Length)
		{
			result = ((ServerConfig.Current.ids[GuildInfo.GuildRank] & a) > 0);
		}
		return result;
	}

	public bool HasGuildPermissionFor(Guild a, int b)
	{
		bool result = false;
		// The same test as HasGuildPermission, but only when a is the player's own guild.
		if (IsSameGuild(a) && 0 <= GuildInfo.GuildRank && GuildInfo.GuildRank < ServerConfig.Current.ids.Length)
		{
			result = ((ServerConfig.Current.ids[GuildInfo.GuildRank] & b) > 0);
		}
		return result;
	}

	public void NotifyFactionChanged()
	{
		_NotifyPropertyChanged(StringTable.Get(-474638509));
	}

	public void NotifyTitleChanged()
	{
		_NotifyPropertyChanged(StringTable.Get(-474636997));
	}

	[Singleton]
	public static Player EmptyItem
	{
		// A single shared placeholder, created on first use with placeholderKind 2.
		get
		{
			if (emptyItem == null)
			{
				emptyItem = new Player
				{
					placeholderKind = 2
				};
			}
			return emptyItem;
		}
	}

	[Singleton]
	public static Player LoadingItem
	{
		get
		{
			// A single shared placeholder, created on first use with placeholderKind 1.
			if (loadingItem == null)
			{
				loadingItem = new Player
				{
					placeholderKind = 1
				};
			}
			return loadingItem;
		}
	}

	[Singleton]
	public static bool IsCurrentUserSet
	{
		get
		{
			// Reads the field directly, so unlike Current it never loads from storage.
			return current != null;
		}
	}

	/// <summary>
	/// Sums the amounts of every non-expired stack of this type. Stacks are not merged, so one type
	/// can span several entries.
	/// </summary>
	public int CountItems(int a)
	{
		int num = 0;
		for (int i = 0; i < itemList.Count; i++)
		{
			if (itemList[i] != null && !itemList[i].IsExpired && itemList[i].Type == a)
			{
				num = num + itemList[i].Amount;
			}
		}
		return num;
	}

	/// <summary>
	/// Returns the first non-expired stack. After SortItems, expirable stacks come before
	/// non-expirable ones and the soonest to expire is first.
	/// </summary>
	public Item FindItem(int a)
	{
		Item result = null;
		for (int i = 0; i < itemList.Count; i++)
		{
			if (itemList[i] != null && !itemList[i].IsExpired && itemList[i].Type == a)
			{
				result = itemList[i];
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// A new Item returned here is not added to itemList.
	/// </summary>
	public Item FindOrCreateItem(int a)
	{
		Item result = FindItem(a);
		if (result == null)
		{
			result = new Item
			{
				Type = a,
				Amount = 0
			};
		}
		return result;
	}

	/// <summary>
	/// Sums stacks with a positive amount that have attribute a, whatever their type.
	/// </summary>
	public int CountUsableItems(int a)
	{
		int num = 0;
		for (int i = 0; i < itemList.Count; i++)
		{
			if (itemList[i] != null && !itemList[i].IsExpired && itemList[i].Amount > 0 && itemList[i].Info.FindAttribute(a) != null)
			{
				num = num + itemList[i].Amount;
			}
		}
		return num;
	}

	public List<Item> GetUsableItems(int a)
	{
		List<Item> list = new List<Item>();
		for (int i = 0; i < itemList.Count; i++)
		{
			if (itemList[i] != null && !itemList[i].IsExpired && itemList[i].Amount > 0 && itemList[i].Info.FindAttribute(a) != null)
			{
				list.Add(itemList[i]);
			}
		}
		return list;
	}

	/// <summary>
	/// If the catalog item has attribute 29, the expiry is server now plus that many seconds,
	/// serialized as a JSON date with its surrounding quotes trimmed. Otherwise the expiry is null.
	/// </summary>
	public void AddItemWithExpiry(int a, int b)
	{
		string expire = null;
		ItemData item = ItemCatalog.Current.FindItem(a);
		if (item != null && item.HasAttribute(29))
		{
			expire = JsonHelper.SerializeGeneric<DateTime>(ServerClock.GetServerNow().AddSeconds((double)item.GetAttributeValue(29))).Trim(new char[]
			{
				'"'
			});
		}
		AddItem(a, b, expire);
	}

	/// <summary>
	/// Only an item with no expiry merges into an existing stack, and only into the first
	/// non-expirable, non-expired stack of the same type. Items with an expiry always start a new
	/// stack. If nothing merges, a new stack is added when b is positive.
	/// </summary>
	public void AddItem(int a, int b, string c)
	{
		for (int i = 0; i < itemList.Count; i++)
		{
			if (itemList[i] != null)
			{
				if (c == null)
				{
					if (!itemList[i].IsExpirable)
					{
						if (!itemList[i].IsExpired)
						{
							if (itemList[i].Type == a)
							{
								itemList[i].Amount = itemList[i].Amount + b;
								b = 0;
								break;
							}
						}
					}
				}
			}
		}
		if (b > 0)
		{
			Item item = new Item();
			item.Type = a;
			item.Amount = b;
			item.Expire = c;
			itemList.Add(item);
		}
		// Sorting and the stock notification run even when nothing was added.
		SortItems();
		ResourceStock.Current.NotifyChanged();
	}

	/// <summary>
	/// Takes from matching stacks in list order until b reaches 0. Example: stacks of 3 and 4,
	/// consuming 5, take 3 and then 2. On a shortfall, what was there is still taken and an error
	/// is shown. Consuming 10 takes 7, returns false and reports 7 to ResourceStock.
	/// </summary>
	public bool ConsumeItem(int a, int b)
	{
		int num = b;
		for (int i = 0; i < itemList.Count; i++)
		{
			if (itemList[i] != null && !itemList[i].IsExpired && itemList[i].Type == a)
			{
				int num2 = Math.Min(itemList[i].Amount, b);
				itemList[i].Amount = itemList[i].Amount - num2;
				b = b - num2;
			}
		}
		if (b > 0)
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BAG_NOT_ENOUGH_AMOUNT);
		}
		// Drops null, expired and empty entries. The index advances only when nothing was removed,
		// because RemoveAt shifts the next entry into the same slot.
		int num3 = 0;
		while (num3 < itemList.Count)
		{
			if (itemList[num3] == null || itemList[num3].IsExpired || itemList[num3].Amount <= 0)
			{
				itemList.RemoveAt(num3);
			}
			else
			{
				num3 = num3 + 1;
			}
		}
		SortItems();
		// num - b is the amount actually consumed.
		ResourceStock.Current.ConsumeInventoryItem(a, num - b);
		return b == 0;
	}

	/// <summary>
	/// The comparison delegate is cached in a static field and reused by every sort.
	/// </summary>
	void SortItems()
	{
		ObservableList<Item> list = itemList;
		if (itemComparison == null)
		{
			itemComparison = new Comparison<Item>(CompareItems);
		}
		list.Sort(itemComparison);
	}

	/// <summary>
	/// With enough items it returns true. Otherwise it compares the Current player's gems with the
	/// unit price times the full amount b.
	/// </summary>
	public bool CanAfford(int a, int b)
	{
		bool result = true;
		int num = CountItems(a);
		if (num < b)
		{
			result = (Current.Gem >= ItemCatalog.Current.FindItem(a).Price * b);
		}
		return result;
	}

	/// <summary>
	/// Uses items if there are enough of them. Otherwise it charges price times b in gems without
	/// touching the items already held. An item with no price shows a not-enough-items error.
	/// </summary>
	public void BuyAndConsume(int a, int b)
	{
		int num = CountItems(a);
		if (num >= b)
		{
			ConsumeItem(a, b);
		}
		else if (ItemCatalog.Current.FindItem(a).Price > 0)
		{
			int num2 = ItemCatalog.Current.FindItem(a).Price * b;
			if (Current.Gem >= num2)
			{
				Current.Gem -= num2;
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
			}
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BAG_NOT_ENOUGH_AMOUNT);
		}
	}

	/// <summary>
	/// Attribute type 7 is applied as a gift and type 8 is ignored. Every other type goes into the
	/// inventory with its expiry.
	/// </summary>
	public void ApplyItem(Item a)
	{
		if (a.Info.AttributeType == 7)
		{
			ApplyGiftItem(a);
		}
		else if (a.Info.AttributeType != 8)
		{
			AddItemWithExpiry(a.Type, a.Amount);
		}
	}

	/// <summary>
	/// Types not listed are ignored.
	/// </summary>
	public void ApplyGiftItem(Item a)
	{
		switch (a.Type)
		{
		case 71:
			AddGuildGiftScore(a);
			break;
		case 116:
			Gem += (long)a.Amount;
			break;
		case 119:
			Gifts.ReferralPoints += a.Amount;
			break;
		case 132:
			MainCity.Crystal += (long)a.Amount;
			break;
		case 133:
			MainCity.Mithril += (long)a.Amount;
			break;
		case 134:
			MainCity.Gold += (long)a.Amount;
			break;
		}
	}

	void AddGuildGiftScore(Item a)
	{
		if (CurrentGuild != null)
		{
			CurrentGuild.GiftScore += a.Amount;
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_UNKNOWN);
		}
	}

	public void BuyItem(ItemData a)
	{
		BuyItemWithNotice(a, true);
	}

	/// <summary>
	/// Checks against the Current player's gems, deducts the price, applies one unit and shows the
	/// notice if b is true. It then queues batch command 303 with the item type, flushes dialogs
	/// and tracks the purchase.
	/// </summary>
	public void BuyItemWithNotice(ItemData a, bool b)
	{
		if (a.Price <= Current.Gem)
		{
			Gem -= a.Price;
			ApplyItem(new Item
			{
				Type = a.ItemType,
				Amount = 1
			});
			if (b)
			{
				MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474687745)), a.Name));
			}
			UserBatchCommand.Execute(303, new CodeRedeemRequest
			{
				Kind = a.ItemType
			}, ServerClock.GetServerNow());
			DialogManager.GetInstance().Flush();
			AnalyticsTracker2.GetInstance().TrackCounter(a.ItemType, a.Name);
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
		}
	}

	/// <summary>
	/// The price is charged here, but the item is not applied locally. Batch command 305 carries
	/// the item type and the recipient's UserID.
	/// </summary>
	public void GiftItemToLord(LordInfo a, ItemData b)
	{
		if (b.Price <= Current.Gem)
		{
			Gem -= b.Price;
			MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474687792)), b.Name, a.Name));
			int cid = 305;
			CodeRedeemRequest request = new CodeRedeemRequest();
			request.Kind = b.ItemType;
			request.SetCode(a.UserID);
			UserBatchCommand.Execute(cid, request, ServerClock.GetServerNow());
			DialogManager.GetInstance().Flush();
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
		}
	}

	/// <summary>
	/// Attribute 18 is the amount and attribute 19 picks the target: crystal, mithril, gold or
	/// gems, for 0–3. Another target returns false without an error. If either attribute is
	/// missing, an error is shown.
	/// </summary>
	public bool ApplyItemEffect(ItemData a, DateTime b)
	{
		bool result = false;
		if (a.HasAttribute(19) && a.HasAttribute(18))
		{
			int num = a.GetAttributeValue(18);
			switch (a.GetAttributeValue(19))
			{
			case 0:
				MainCity.Crystal += (long)num;
				result = true;
				break;
			case 1:
				MainCity.Mithril += (long)num;
				result = true;
				break;
			case 2:
				MainCity.Gold += (long)num;
				result = true;
				break;
			case 3:
				Gem += (long)num;
				result = true;
				break;
			}
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BAG_INVALID_SLOT);
		}
		return result;
	}

	/// <summary>
	/// Returns true when the buff slot in attribute 8 is still on cooldown at b. It returns false
	/// when the item has no attribute 8.
	/// </summary>
	public bool ApplyBuffItem(ItemData a, DateTime b)
	{
		bool result = false;
		if (a.HasAttribute(8))
		{
			result = IsBuffOnCooldown(a.GetAttributeValue(8), b);
		}
		return result;
	}

	/// <summary>
	/// Attribute 8 picks the slot. If the slot's cooldown has passed at b, it records the start b,
	/// the end b plus attribute 9 seconds and the bonus from attribute 15. Example: b at 12:00 with
	/// attribute 9 set to 3600 runs to 13:00.
	/// </summary>
	public bool ActivateBuff(ItemData a, DateTime b)
	{
		bool result = false;
		int num = a.GetAttributeValue(8);
		if (!TimeSeriesHelper.IsAfter(BuffCooldown, num, b))
		{
			BuffStartTime = TimeSeriesHelper.SetDateTimeAt(BuffStartTime, num, ConfigTable.Current.Entries.Length, b);
			Buffs = TimeSeriesHelper.SetDateTimeAt(Buffs, num, ConfigTable.Current.Entries.Length, b.AddSeconds((double)a.GetAttributeValue(9)));
			BuffBonus = TimeSeriesHelper.ResizeIntArray(BuffBonus, ConfigTable.Current.Entries.Length, num, a.GetAttributeValue(15));
			ItemEffect effect = a.FindAttribute(10);
			if (effect != null)
			{
				// Cooldown counts from the new end time, which is why Buffs is assigned first.
				// With attribute 10 set to 600, the cooldown ends at 13:10.
				BuffCooldown = TimeSeriesHelper.SetDateTimeAt(BuffCooldown, num, ConfigTable.Current.Entries.Length, Buffs[num].AddSeconds((double)effect.Value));
			}
			result = true;
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BUFF_IN_COOLDOWN);
		}
		return result;
	}

	/// <summary>
	/// The JSON snapshot of the current bonuses lets OnBonusUpdated tell whether the server has
	/// sent anything new yet.
	/// </summary>
	public void StartBonusRefresh(int a)
	{
		bonusRefreshRetries = a;
		bonusSnapshot = JsonHelper.SerializeGeneric<int[]>(Current.Bonus);
		SendBonusUpdate();
	}

	public void SendBonusUpdate()
	{
		// Each request field carries the current identifier of a table only while the version is
		// valid and the table is loaded, and null otherwise.
		DialogManager.GetInstance().Flush();
		DeviceInfoHandler handler = new DeviceInfoHandler();
		DeviceInfoRequest request = new DeviceInfoRequest();
		DeviceInfoRequest request2 = request;
		string formationCode;
		if (GameSettings.IsVersionValid && FormationTable.Current != null)
		{
			formationCode = FormationTable.Current.Code;
		}
		else
		{
			formationCode = null;
		}
		request2.AdvertisingId = formationCode;
		DeviceInfoRequest request3 = request;
		string levelName;
		if (GameSettings.IsVersionValid && LevelTable2.Current != null)
		{
			levelName = LevelTable2.Current.Name;
		}
		else
		{
			levelName = null;
		}
		request3.Resolution = levelName;
		DeviceInfoRequest request4 = request;
		string layoutName;
		if (GameSettings.IsVersionValid && UnitLayoutData.Current != null)
		{
			layoutName = UnitLayoutData.Current.Name;
		}
		else
		{
			layoutName = null;
		}
		request4.Hardware = layoutName;
		// The response is handled only through the deferred handler set here.
		handler.WithRequest(request).SetDeferredHandler(new ServerRequest<DeviceInfoRequest, FullSyncResponse>.ResponseCallback(OnBonusUpdated));
	}

	public bool IsBuffActive(int a, DateTime b)
	{
		return TimeSeriesHelper.IsAfter(Buffs, a, b);
	}

	public bool IsBuffOnCooldown(int a, DateTime b)
	{
		return TimeSeriesHelper.IsAfter(BuffCooldown, a, b);
	}

	public TimeSpan GetBuffRemaining(int a, DateTime b)
	{
		return TimeSeriesHelper.GetTimeUntil(Buffs, a, b);
	}

	public TimeSpan GetCooldownRemaining(int a, DateTime b)
	{
		return TimeSeriesHelper.GetTimeUntil(BuffCooldown, a, b);
	}

	/// <summary>
	/// Each slot is read from arrays sized to the ConfigTable entry count. Duration is the end time
	/// minus the start time.
	/// </summary>
	public TimeSpan GetBuffDuration(int a)
	{
		int count = ConfigTable.Current.Entries.Length;
		return TimeSeriesHelper.GetDateTimeAt(Buffs, a, count) - TimeSeriesHelper.GetDateTimeAt(BuffStartTime, a, count);
	}

	/// <summary>
	/// Measured from the buff start, so the value includes the active time as well as the wait
	/// after it.
	/// </summary>
	public TimeSpan GetCooldownDuration(int a)
	{
		int count = ConfigTable.Current.Entries.Length;
		return TimeSeriesHelper.GetDateTimeAt(BuffCooldown, a, count) - TimeSeriesHelper.GetDateTimeAt(BuffStartTime, a, count);
	}

	public void RequestStatsRefresh()
	{
		new CityTable().WithRequest(new EmptyRequest()).SetDeferredHandler(new ServerRequest<EmptyRequest, ShopUpdateResponse>.ResponseCallback(OnStatsRefreshed));
	}

	public void UseRelocationToken()
	{
		// Every relocation item is used up at once, and the request is sent only if there was at
		// least one.
		int num = CountItems(93);
		if (num > 0)
		{
			ConsumeItem(93, num);
			new BaseRequestExchange().WithRequest(new BaseRequest());
		}
	}

	/// <summary>
	/// During a cross-kingdom war, the dialog is offered when the main city is not on the arena
	/// continent. Otherwise it is offered when the city sits in a realm where the player has no war
	/// ally. Neither case opens a second copy of the dialog.
	/// </summary>
	public void CheckCrossKingdomTeleport()
	{
		Continent continent = Continent;
		if (continent != null && !continent.IsTutorial)
		{
			if (continent.IsUnderCrossKingdomWar)
			{
				if (MainCity != null && MainCity.Continent != null && MainCity.Continent.Id != continent.Details.jpf && UIDialog.GetFirstDialogOfType(typeof(CrossKingdomWarTeleportDialog)) == null)
				{
					CrossKingdomWarTeleportDialog.Show(true);
				}
			}
			else if (MainCity != null && MainCity.Continent != null && MainCity.Continent.IsRealm && !MainCity.Continent.HasWarAlly(Id) && UIDialog.GetFirstDialogOfType(typeof(CrossKingdomWarTeleportDialog)) == null)
			{
				CrossKingdomWarTeleportDialog.Show(false);
			}
		}
	}

	public bool IsInContinent(Continent a)
	{
		bool result = false;
		if (a != null)
		{
			// Also true when a is the arena continent named by the player's continent. Continent
			// is not null-checked.
			result = (Continent.Id == a.Id);
			if (!result && Continent.Details != null)
			{
				result = (Continent.Details.jpf == a.Id);
			}
		}
		return result;
	}

	[Singleton]
	public bool IsBarrackBoostEnabled
	{
		get
		{
			// Enabled by the main city's continent, or else by a positive level in bonus slot 69.
			bool flag = MainCity != null && MainCity.Continent != null && MainCity.Continent.EnableBarrackBoost;
			if (!flag)
			{
				flag = (CityBonus.GetBonusLevel(69, Bonus) > 0);
			}
			return flag;
		}
	}

	private static void SendPlayerAction()
	{
		new PlayerActionExchange().WithRequest(new PlayerActionRequest());
	}

	/// <summary>
	/// Stacks that can expire come before those that cannot. Two expirable stacks are ordered by
	/// remaining time, soonest first, whatever their type. Two permanent stacks are ordered by Type
	/// ascending.
	/// </summary>
	private static int CompareItems(Item a, Item b)
	{
		int result = a.Type - b.Type;
		if (a.IsExpirable)
		{
			if (b.IsExpirable)
			{
				result = a.RemainingTime.CompareTo(b.RemainingTime);
			}
			else
			{
				result = -1;
			}
		}
		else if (b.IsExpirable)
		{
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// A failed response changes nothing. When the response has Flags, a rise in bonus slot 33 is
	/// applied to the city's health before the new bonuses are stored.
	/// </summary>
	private void OnBonusUpdated(FullSyncResponse a, ManagedSocket b)
	{
		if (BaseResponse.SUCCESS(a))
		{
			if (a.Flags != null)
			{
				float num = CityBonus.GetBonusValue(33, Current.Bonus);
				float num2 = CityBonus.GetBonusValue(33, a.Flags);
				if (num < num2)
				{
					Current.MainCity.ApplyHealthBuff(num, num2);
				}
				Current.Bonus = a.Flags;
				// While retries remain and the server returns the same bonuses as the snapshot, it
				// asks again 3 seconds later. Example: StartBonusRefresh(2) polls at most twice
				// more.
				if (bonusRefreshRetries > 0 && bonusSnapshot == JsonHelper.SerializeGeneric<int[]>(a.Flags))
				{
					bonusRefreshRetries--;
					UpdateManager.BeginInvoke(new Action(ResendBonusUpdate), 3f);
				}
			}
			// The three tables are replaced on every successful response, even when Flags is null.
			FormationTable.Current = a.Troops;
			LevelTable2.Current = a.Map;
			UnitLayoutData.Current = a.Stats;
		}
	}

	/// <summary>
	/// A notice appears when any report count or the inbox unread count goes up. After that, every
	/// counter is overwritten with the server values and saved, and the ignored-user list is
	/// replaced by Tags.
	/// </summary>
	void OnStatsRefreshed(ShopUpdateResponse a, ManagedSocket b)
	{
		if (a != null && a.Error == null)
		{
			if (a.Total > Report.AttackUnreadCount || a.Offset > Report.DefendUnreadCount || a.Limit > Report.SpyUnreadCount)
			{
				MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474687862)));
			}
			// Total, Offset and Limit carry the attack, defend and spy unread counts, and Flags
			// carries the starred count.
			Report.AttackUnreadCount = a.Total;
			Report.DefendUnreadCount = a.Offset;
			Report.SpyUnreadCount = a.Limit;
			Report.StarredCount = a.Flags;
			Report.NotifyChanged();
			if (a.Status > Mail.InboxUnreadCount)
			{
				MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474687854)));
			}
			Mail.InboxUnreadCount = a.Status;
			Mail.StarredCount = a.PageCount;
			Mail.Save();
			Marks.MarksArray = a.Ranks;
			Marks.Save();
			ignoredUsers.Clear();
			if (a.Tags != null)
			{
				ignoredUsers.AddRange(a.Tags);
			}
		}
	}

	void ResendBonusUpdate()
	{
		SendBonusUpdate();
	}

	/// <summary>
	/// Used for the Continent lookup, for matching guild members and in the war-ally check.
	/// </summary>
	[StringKey("ID")]
	public string Id;

	[Singleton]
	private string name;

	[Singleton]
	private int faction;

	[Singleton]
	private long honor;

	[Singleton]
	private long arenaPoints;

	[Singleton]
	private DateTime[] buffs;

	[Singleton]
	private CityBase mainCity;

	[Singleton]
	private long power;

	[Singleton]
	private int userFlag;

	[Singleton]
	private long userFlag2;

	[Singleton]
	private static Player current;

	[Singleton]
	private long gem;

	[StringKey("H")]
	public string secondaryId;

	[StringKey("I")]
	public DateTime createdAt;

	[StringKey("J")]
	public string referralCode;

	[Singleton]
	private DateTime[] buffCooldown;

	[Singleton]
	private DateTime[] buffStartTime;

	[Singleton]
	private long vipScore;

	[Singleton]
	private GuildInfo guildInfo;

	[Singleton]
	private int portrait;

	[Singleton]
	private string portraitId;

	[Singleton]
	private Guild currentGuild;

	[Singleton]
	private int inviteCount;

	[Singleton]
	private string message;

	[Singleton]
	private int[] bonus;

	[Singleton]
	private string title;

	[Singleton]
	private DateTime titleExpiration;

	[Singleton]
	private int notificationSetting;

	[Singleton]
	private PlayerGiftData gifts;

	[StringKey("AB")]
	public DateTime registeredAt;

	[Singleton]
	private int[] buffBonus;

	[StringKey("AD")]
	public float ratingScore;

	[StringKey("AE")]
	public DateTime lastLoginAt;

	[StringKey("AF")]
	public string localeCode;

	[Singleton]
	private string[] referredUsers;

	[Singleton]
	private DateTime chatBan;

	[Singleton]
	private QuestLog quests;

	[Singleton]
	string gameCenterId;

	[Singleton]
	Troop[][] troopSet;

	[Singleton]
	CityData mainHero;

	[Singleton]
	DateTime lastGuildDonation;

	[Singleton]
	int originFaction;

	[Singleton]
	string arenaSignupDate;

	[Singleton]
	ChatMessageData[] medals;

	[Singleton]
	int questNotifyCount;

	[Singleton]
	int friendGiftCount;

	[Singleton]
	int guildGiftCount;

	[Singleton]
	int referralGiftCount;

	[Singleton]
	int giftCount;

	[Singleton]
	bool isSelected;

	[Singleton]
	ReportInbox report;

	[Singleton]
	MailBox mail;

	[Singleton]
	MarkCollection marks;

	[Singleton]
	NotificationCounter counts;

	[Singleton]
	int unreadBlogs;

	/// <summary>
	/// Holds one of the eState values. The shared placeholders set it and everything else keeps 0.
	/// </summary>
	[Singleton]
	public int placeholderKind;

	/// <summary>
	/// Values of placeholderKind: a real entry, the loading slot (LoadingItem) and the empty slot
	/// (EmptyItem).
	/// </summary>
	public static class eState
	{
		public const int Available = 0;
		public const int Locked = 1;
		public const int NotFound = 2;
	}

	[Singleton]
	public string placeholderLabel;

	[Singleton]
	static Player emptyItem;

	[Singleton]
	static Player loadingItem;

	/// <summary>
	/// Counts down in OnBonusUpdated. It is only an instance field, so it belongs to whichever
	/// Player started the refresh.
	/// </summary>
	int bonusRefreshRetries;

	/// <summary>
	/// Compared as a string with the serialized Flags of each response.
	/// </summary>
	string bonusSnapshot;

	/// <summary>
	/// Built once and reused for each delayed SendPlayerAction.
	/// </summary>
	static Action sendPlayerActionCallback;

	static Comparison<Item> itemComparison;

	private sealed partial class MessageContext
	{
		/// <summary>
		/// The value added to ignoredUsers on confirmation.
		/// </summary>
		internal string Text;

		internal string Subject;

		/// <summary>
		/// The player whose ignoredUsers list is updated.
		/// </summary>
		internal Player Owner;

		/// <summary>
		/// Button 0 confirms: the user (by ID) joins the ignored users.
		/// </summary>
		internal void OnConfirmed(int buttonIndex)
		{
			if (buttonIndex == 0)
			{
				// Duplicates are not checked, so confirming twice adds the same value twice.
				Owner.ignoredUsers.Add(Text);
			}
		}
	}

	private sealed partial class PowerContext
	{
		/// <summary>
		/// The new level computed in RecalculatePower, used in the notice text.
		/// </summary>
		internal int Power2;

		internal void ShowLevelUp()
		{
			// Runs 1 second after the power change through UpdateManager.
			NoticeDialog.ShowNotice(TextHelper.FormatLocalized("$GUI_Plunder_Worldcup_Power_Label", Power2));
		}
	}
}
