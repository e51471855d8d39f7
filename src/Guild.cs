/*
 * Client-side guild record that is read from short string keys and raises change notifications. It
 * derives display values and rule values from game settings, the world map and the server clock.
 * Most stored properties write through _SetProperty with their own name, and members marked
 * [Singleton] have no string key. Assign merges a newer copy of the same guild between BeginUpdate
 * and EndUpdate, and MembersArray turns a plain array into the observable members list. The static
 * Request methods check the current player's permission, faction and level before sending a join
 * or invite request, and the nested context classes carry per-request state to the deferred
 * response handlers.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using Mineria.Network;
using UnityEngine;
using SH.Model;

public sealed partial class Guild : ObservableEntity, IAssignable
{
	[StringKey("ID")]
	public string Id;
	[Singleton] private string _Name;
	[Singleton] string _ShortCode;
	[Singleton] public ObservableList<GuildMember> members = new ObservableList<GuildMember>("Guild.Members", true, true);
	/// <summary>
	/// Set by MarkMembersDirty and cleared whenever MembersArray is assigned, so it stays true only
	/// until a new member list arrives.
	/// </summary>
	[Singleton] public bool membersDirty;

	[Singleton] private long _GiftScore;
	[Singleton] private long _Fund;
	[Singleton] private int _CoA;
	[Singleton] private string _Language;
	[Singleton] private string _Leader;
	[Singleton] private int _JoinType;
	[Singleton] private int _PowerLvRequired;
	[Singleton] private string _Description;
	[Singleton] private int _MemberCount;
	[Singleton] private int _ApplicantCount;
	[Singleton] private string _Bulletin;
	[Singleton] private DateTime _NextBoradcast;
	[Singleton] private int _Faction;
	[Singleton] private long _Power;
	[Singleton] private long _TempleTime;
	[Singleton] private GiftOffer[] _Gifts;
	[Singleton] private DateTime _NextGuildRecruit;
	[Singleton] private int _GuildRegionCount;
	[Singleton] private MapCellRecord[] _ComplexToConquer;
	[Singleton] private string _GuildColor;
	[Singleton] private int _GuildColorChangeCout;
	[Singleton] private DateTime _NextComplexReset;
	[Singleton] private int[] _Bonus;
	[Singleton] private SkillProgress[] _Technology;
	[Singleton] private int _OriginFaction;
	[Singleton] private string _ArenaSignupDate;
	[Singleton] private string _CurrentContinentID;
	[Singleton] private int _GuildFlag;
	[Singleton] private ChatMessageData[] _Medals;
	[Singleton] private long _Honor;
	[Singleton] private long _ArenaPoints;
	[Singleton] private bool _IsSelected;
	/// <summary>
	/// 1 marks the shared LoadingItem and 2 marks the shared EmptyItem; a guild built any other way
	/// keeps 0 unless something sets it.
	/// </summary>
	[Singleton] public int stateCode;
	[Singleton] public string stateText;
	[Singleton] private static Guild _EmptyItem;
	[Singleton] private static Guild _LoadingItem;

	/// <summary>
	/// Locale codes, in the fixed order that Languages exposes.
	/// </summary>
	private static string[] _Languages = { "tc_cn",
										"en_us",
										"es_es",
										"pt_pt",
										"it_it",
										"de_de",
										"de_at",
										"de_ch",
										"fr_fr",
										"fr_be",
										"ru_ru",
										"sv_se",
										"ja_jp",
										"el_gr",
										"pl_pl",
										"pt_br",
										"ko_kr",
										"nl_nl",
										"nl_be",
										"zh_cn",
										"hu_hu",
										"et_ee",
										"no_no",
										"bg_bg",
										"hr_hr",
										"lv_lv",
										"lt_lt",
										"tr_tr"};

	/// <summary>
	/// All available languages
	/// </summary>
	public static string[] Languages
	{
		// Returns the shared array itself, so a caller that writes into it changes the list for
		// every other caller.
		get { return _Languages; }
	}

	/// <summary>
	/// Name of the guild
	/// </summary>
	[StringKey("A")]
	public string Name
	{
		get { return _Name; }
		set { _SetProperty("Name", ref _Name, value); }
	}
	/// <summary>
	/// Short code of the guild
	/// </summary>
	[StringKey("B")]
	public string ShortCode
	{
		get { return _ShortCode; }
		set { _SetProperty("ShortCode", ref _ShortCode, value); }
	}

	/// <summary>
	/// Serialized view of the members list: reading copies it out to a new array, and writing
	/// rebuilds it.
	/// </summary>
	[StringKey("C")]
	public GuildMember[] MembersArray
	{
		get { return members.ToArray(); }
		set
		{
			// The list is cleared first, so assigning null leaves the guild with no members.
			members.Clear();
			if(value != null)
			{
				// Each non-null entry goes through ResourceHelper.CloneValue, and the result gets
				// this guild as its back-reference; a null entry stays null at its index and is
				// still added to the list.
				GuildMember[] list = new GuildMember[value.Length];
				for(int i = 0; i < value.Length; ++i)
				{
					if(value[i] != null)
					{
						list[i] = ResourceHelper.CloneValue<GuildMember>(value[i]);
						list[i].guild = this;
					}
				}
				members.AddRange(list);
			}
			
			// Any full replacement counts as a new member list, so the flag set by
			// MarkMembersDirty is cleared here.
			membersDirty = false;
		}
	}

	[StringKey("D")]
	public long GiftScore
	{
		get { return _GiftScore; }
		set { _SetProperty("GiftScore", ref _GiftScore, value); }
	}
	/// <summary>
	/// Get the current gift level
	/// </summary>
	[Singleton] public int GiftLevel { get { return GameSettings2.FindTierIndex(GameSettings2.Current.CostThresholds, GiftScore); } }
	/// <summary>
	/// Get the score needed for the reward of next level
	/// </summary>
	[Singleton] public long NextLevelGiftScore { get { return GameSettings2.GetTierValue(GameSettings2.Current.CostThresholds, GiftLevel + 1); } }
	[StringKey("E")] public long Fund { get { return _Fund; } set { _SetProperty("Fund", ref _Fund, value); } }
	[StringKey("F")]
	public int CoA { get { return _CoA; } set { _SetProperty("CoA", ref _CoA, value); } }
	[StringKey("G")] 
	public string Language { get { return _Language; } set{ _SetProperty("Language", ref _Language, value);} }
	[StringKey("H")]
	public string Leader { get { return _Leader; } set { _SetProperty("Leader", ref _Leader, value); } }
	[StringKey("I")]
	public int JoinType { get { return _JoinType; } set { _SetProperty("JoinType", ref _JoinType, value); } }
	/// <summary>
	/// Localized label for the raw join type; a value other than 0, 1 or 2 gives an empty string.
	/// </summary>
	[Singleton] public string JoinTypeString { get { return GetJoinTypeText(_JoinType); } }
	[StringKey("J")]
	public int PowerLvRequired { get { return _PowerLvRequired; } set { _SetProperty("PowerLvRequired", ref _PowerLvRequired, value); } }
	[StringKey("K")] public string Description { get { return _Description; } set { _SetProperty("Description", ref _Description, value); } }
	[StringKey("L")] public int MemberCount { get { return _MemberCount; } set { _SetProperty("MemberCount", ref _MemberCount, value); } }
	[StringKey("M")] public int ApplicantCount { get { return _ApplicantCount; } set { _SetProperty("ApplicantCount", ref _ApplicantCount, value); } }
	[StringKey("N")] public string Bulletin { get { return _Bulletin; } set { _SetProperty("Bulletin", ref _Bulletin, value); } }
	[StringKey("O")] public DateTime NextBoradcast { get { return _NextBoradcast; } set { _SetProperty("NextBoradcast", ref _NextBoradcast, value); } }
	[StringKey("P")] public int Faction { get { return _Faction; } set { _SetProperty("Faction", ref _Faction, value); } }
	/// <summary>
	/// Unlike its neighbours, this auto-property has no backing field and does not go through
	/// _SetProperty.
	/// </summary>
	[StringKey("Q")] public long GuildStatsValue { get; set; }
	[StringKey("R")] public long Power { get { return _Power; } set { _SetProperty("Power", ref _Power, value); } }
	[StringKey("S")] public long TempleTime { get { return _TempleTime; } set { _SetProperty("TempleTime", ref _TempleTime, value); } }
	[StringKey("T")] public GiftOffer[] Gifts
	{
		get { return _Gifts; }
		set
		{
			// When a current player is set, incoming gifts are filtered for that player before
			// they are stored; without one, the array is stored unchanged, including null.
			if (Player.IsCurrentUserSet)
			{
				List<GiftOffer> giftNew = new List<GiftOffer>();
				// A null incoming array still produces an empty array here, not null.
				if (value != null)
				{
					// lastLogin stays at DateTime.MinValue when no member matches, and then no
					// gift is dropped for its age.
					DateTime lastLogin = DateTime.MinValue;
					for (int j = 0; j < members.Count; ++j)
					{
						if (members[j].continentId == Player.Current.Id)
						{
							lastLogin = members[j].LastLogin;
							break;
						}
					}

					for (int i = 0; i < value.Length; ++i)
					{
						// A gift with a Tags array is kept only if the player's Id is in it; a
						// gift with null Tags is kept for any player.
						if (value[i].Tags != null && Array.IndexOf(value[i].Tags, Player.Current.Id) < 0)
							continue;

						// Gifts created before lastLogin are dropped; for example, a gift created
						// one hour before that time is not kept.
						if (value[i].CreatedAt < lastLogin)
							continue;

						giftNew.Add(value[i]);
					}
				}
				_SetProperty("Gifts", ref _Gifts, giftNew.ToArray());
			}
			else
			{
				_SetProperty("Gifts", ref _Gifts, value);
			}
		}
	}

	[StringKey("U")] public DateTime NextGuildRecruit { get { return _NextGuildRecruit; } set { _SetProperty("NextGuildRecruit", ref _NextGuildRecruit, value); } }
	[StringKey("V")] public int GuildRegionCount { get { return _GuildRegionCount; } set { _SetProperty("GuildRegionCount", ref _GuildRegionCount, value); } }
	/// <summary>
	/// Level of the technology at index 0, or 0 when Technology is null or empty.
	/// </summary>
	[Singleton] public int GuildRegionLevel
	{
		get
		{
			int res = 0;
			SkillProgress tech = this.GetTechnology(0);
			if (tech != null)
				res = tech.Level;

			return res;
		}
	}

	/// <summary>
	/// Remaining region slots, clamped at zero: a cap of 5 with 7 regions gives max(0, -2) = 0.
	/// </summary>
	[Singleton]
	public int GuildTargetCap
	{
		get
		{
			return Math.Max(0, this.GuildRegionCap - this.GuildRegionCount);
		}
	}

	[Singleton] 
	public int GuildRegionCap
	{
		get { return CityBonus.GetBonusLevel(67, Bonus); }
	}

	[Singleton]
	public int GuildHomelandRegionCount
	{
		get
		{
			// Counts cells of the guild war continent's grid that this guild contests and that are
			// flagged as guild homeland; a missing continent, grid or section array gives 0.
			int count = 0;
			if (Homeland != null && Homeland.MapGrid != null)
			{
				MapCellInfo[][] map = Homeland.MapGrid.sections;
				if (map != null)
				{
					// Built once before the scan, so every cell is compared against the same
					// GuildInfo.
					GuildInfo filter = GuildInfo.FromGuild(this);

					for (int x = 0; x < map.Length; ++x)
					{
						for (int y = 0; y < map[x].Length; ++y)
						{
							if (map[x][y] != null && map[x][y].IsContestingGuild(filter) && map[x][y].IsGuildHomeland)
							{
								count++;
							}
						}
					}
				}
			}
			return count;
		}
	}

	[StringKey("W")]
	public MapCellRecord[] ComplexToConquer
	{
		get
		{
			return _ComplexToConquer;
		}
		set
		{
			_SetProperty("ComplexToConquer", ref _ComplexToConquer, value);
		}
	}

	/// <summary>
	/// Adds complexId as a conquer target stamped with the current player and the server time; it
	/// does nothing when complexId is already a target.
	/// </summary>
	public void AddConquerTarget(string complexId)
	{
		if (this.HasConquerTarget(complexId) == 0)
		{
			List<MapCellRecord> list = new List<MapCellRecord>();
			if (ComplexToConquer != null)
			{
				list.AddRange(ComplexToConquer);
			}

			list.Add(new MapCellRecord()
			{
				mapCellId = complexId,
				lordInfo = LordInfo.FromUser(Player.Current),
				refreshTime = ServerClock.GetServerNow(),
			});

			// The array is replaced rather than edited in place, so the change goes through the
			// ComplexToConquer setter.
			this.ComplexToConquer = list.ToArray();
		}
	}

	/// <summary>
	/// Returns 1 when complexId is among the targets and 0 otherwise, including when there are no
	/// targets at all.
	/// </summary>
	public int HasConquerTarget(string complexId)
	{
		int res = 0;
		if (ComplexToConquer != null)
		{
			for (int i = 0; i < ComplexToConquer.Length; ++i)
			{
				if (ComplexToConquer[i].mapCellId == complexId)
				{
					res = 1;
					break;
				}
			}
		}
		return res;
	}

	[Singleton]
	public int ConquerTargetCount
	{
		get
		{
			if (_ComplexToConquer != null)
				return _ComplexToConquer.Length;
			else
				return 0;
		}
	}

	[Singleton]
	public long MarkComplexCost
	{
		get
		{
			// The tier index counts existing regions, pending targets and the one about to be
			// marked: 2 regions and 1 target look up tier 4.
			return GameSettings2.GetTierValue(GameSettings2.Current.TimedRewardIds, (GuildRegionCount + ConquerTargetCount + 1));
		}
	}

	[Singleton]
	public int AvailableConquerTargetCount
	{
		get
		{
			// Unlike GuildTargetCap, this is not clamped, and it also subtracts pending targets: a
			// cap of 5, 3 regions and 4 targets give -2.
			int res = this.GuildRegionCap - this.GuildRegionCount;
			if (ComplexToConquer != null)
			{
				res -= ComplexToConquer.Length;
			}
			return res;
		}
	}

	[Singleton]
	public Continent Homeland 
	{ 
		get
		{
			// Every guild reports the same continent here.
			return Continent.GuildWarContinent;
		}
	}

	#region Guild Customize
	[StringKey("Z")] public string GuildColor { get { return _GuildColor; } set { _SetProperty("GuildColor", ref _GuildColor, value); } }
	[StringKey("AA")] public int GuildColorChangeCout { get { return _GuildColorChangeCout; } set { _SetProperty("GuildColorChangeCout", ref _GuildColorChangeCout, value); } }
	[StringKey("AB")] public DateTime NextComplexReset { get { return _NextComplexReset; } set { _SetProperty("NextComplexReset", ref _NextComplexReset, value); } }
	[StringKey("AC")] public int[] Bonus { get { return _Bonus; } set { _SetProperty("Bonus", ref _Bonus, value); } }
	[StringKey("AD")] public SkillProgress[] Technology { get { return _Technology; } set { _SetProperty("Technology", ref _Technology, value); } }
	#endregion


	#region ARENA
	/// <summary>
	/// AF
	/// </summary>
	[StringKey("AF")]
	public int OriginFaction
	{
		// A stored -1 means unset and falls back to the current Faction; any other value, 0
		// included, is returned as it is.
		get { return _OriginFaction != -1 ? _OriginFaction : Faction; }
		set { _SetProperty("OriginFaction", ref _OriginFaction, value); }
	}

	/// <summary>
	/// AG
	/// </summary>
	[StringKey("AG")]
	public string ArenaSignupDate
	{
		get { return _ArenaSignupDate; }
		set { _SetProperty("ArenaSignupDate", ref _ArenaSignupDate, value); }
	}

	/// <summary>
	/// AH
	/// </summary>
	[StringKey("AH")]
	public string CurrentContinentID
	{
		// A null or empty stored id falls back to the Id of the continent found for this guild's
		// own Id.
		get { return string.IsNullOrEmpty(_CurrentContinentID) ? Continent.Id : _CurrentContinentID; }
		set { _SetProperty("CurrentContinentID", ref _CurrentContinentID, value); }
	}
	
	[Singleton]
	public Continent CurrentContinent
	{
		get
		{
			return WorldMap.Current.FindContinent(CurrentContinentID);
		}
	}

	/// <summary>
	/// AI
	/// </summary>
	[StringKey("AI")]
	public int GuildFlag
	{
		get { return this._GuildFlag; }
		set { this._SetProperty("GuildFlag", ref _GuildFlag, value); }
	}

	/// <summary>
	/// check if this guild selected a faction in arena 
	/// </summary>
	[Singleton]
	public bool IsArenaFactionSelected
	{
		// Bit 0x2 of GuildFlag; with GuildFlag 6, both this and IsThroneWar (bit 0x4) are true.
		get { return (GuildFlag & 0x2) > 0; }
	}
	#region ThroneWar
	[Singleton]
	public bool IsThroneWar
	{
		get { return (GuildFlag & 0x4) > 0; }
	}

	[StringKey("AJ")]
	public ChatMessageData[] Medals
	{
		get
		{
			return _Medals;
		}
		set
		{
			_SetProperty("Medals", ref _Medals, value);
		}
	}

	#endregion throne war

	[Singleton]
	public bool IsArenaSignedUp
	{
		// Any non-empty signup date counts as signed up, even one whose countdown has already run
		// out.
		get { return !string.IsNullOrEmpty(ArenaSignupDate); }
	}

	/// <summary>
	/// time in float, count down time in seconds
	/// </summary>
	[Singleton]
	public float ArenaSignupTime
	{
		get
		{
			float res = 0;
			if (!string.IsNullOrEmpty(ArenaSignupDate))
			{
				try
				{
					// Seconds from server now until the parsed signup date, floored at 0; a date
					// that fails to parse also gives 0 instead of throwing.
					res = (float)Math.Max(0, (JsonHelper.GetInstance().ParseDateTime(ArenaSignupDate) - ServerClock.GetServerNow()).TotalSeconds);
				}
				catch
				{
					res = 0;
				}
			}
			return res;
		}
	}

	/// <summary>
	/// count down time in seconds.
	/// gained by the continent this guild signuped.
	/// </summary>
	[Singleton]
	public float ArenaFactionSelectionTime
	{
		get
		{
			float res = 0;
			// The signup continent is looked up only when selection is enabled; otherwise the
			// result stays 0.
			if (IsArenaFactionSelectionEnabled)
			{
				//make sure the guild signup continent info is available
				Continent guildContinent = WorldMap.Current.FindContinent(Continent.Details.jpf);
				if (guildContinent != null && guildContinent.IsArenaFactionSelectionOpen)
				{
					res = guildContinent.ArenaFactionSelectionTime;
				}
			}
			return res;
		}
	}

	[Singleton]
	public bool IsArenaSignupEnabled
	{
		get
		{
			// Signup needs arena details with jpj not equal to -1 and a signup continent
			// key. An existing signup stays enabled only while its countdown is still running.
			bool res = false;
			Continent ga = Continent;
			if (ga.Details != null && ga.Details.jpj != -1 && !string.IsNullOrEmpty(ga.Details.jpf))
			{
				if (IsArenaSignedUp)
				{
					res = ArenaSignupTime > 0;
				}
				else
				{
					res = true;
				}
			}
			return res;
		}
	}

	[Singleton]
	public bool IsArenaFactionSelectionEnabled
	{
		get
		{
			bool res = false;
			// Once the 0x2 flag is set, this stays false.
			if (!IsArenaFactionSelected)
			{
				Continent ga = Continent;
				if (ga.Details != null && ga.Details.jpj != -1 && !string.IsNullOrEmpty(ga.Details.jpf))
				{
					// The guild must be signed up and currently on the continent named by
					// Details.jpf, and that continent must report its selection window as open.
					if (IsArenaSignedUp && CurrentContinentID == ga.Details.jpf)
					{
						Continent guildContinent = WorldMap.Current.FindContinent(ga.Details.jpf);
						if (guildContinent != null)
						{
							res = guildContinent.IsArenaFactionSelectionOpen;
						}
					}
				}
			}
			return res;
		}
	}
	#endregion ARENA

	#region Complex Reset
	[Singleton]
	public bool IsComplexResetReady
	{
		// The comparison is strict: at exactly NextComplexReset the reset is not yet ready,
		// although the remaining cooldown already reads 0.
		get { return ServerClock.GetServerNow() > NextComplexReset; }
	}

	[Singleton]
	public float RemainingComplexResetCooldown
	{
		get
		{
			return (float)Math.Max(0, (NextComplexReset - ServerClock.GetServerNow()).TotalSeconds);
		}
	}

	#endregion
	[Singleton]
	public int GuildColorChangePrice
	{
		get
		{
			// The price doubles with each past change: with MaxHistoryEntries at 100 and 3
			// changes, it is 100 * 2^3 = 800.
			return (int)(GameSettings2.Current.MaxHistoryEntries * Math.Pow(2, GuildColorChangeCout));
		}
	}

	/// <summary>
	/// get the section color 
	/// </summary>
	public Color SectionColor
	{
		get
		{
			// The faction colour is the fallback, and a non-empty GuildColor hex string overrides
			// it.
			var res = Player.GetFactionColor(Faction);
			if(!string.IsNullOrEmpty(GuildColor))
			{
				res = res.FromHexString(GuildColor);
			}
			return res;
		}
	}
	#region GuildGift

	[Singleton]
	public GiftOffer[] NormalizedGifts
	{
		get
		{
			// Matches each stored gift with the current player's GuildGiftState by Id; a gift
			// without an entry gets state 0, and gifts in state 2 are left out.
			List<GiftOffer> givenGifts = new List<GiftOffer>();
			if (this.Gifts != null)
			{
				for (int i = 0; i < this.Gifts.Length; ++i)
				{
					int state = 0;
					if (Player.Current.Gifts.GuildGiftState != null)
					{
						for (int j = 0; j < Player.Current.Gifts.GuildGiftState.Length; ++j)
						{
							if (Player.Current.Gifts.GuildGiftState[j].Id == Gifts[i].Id)
							{
								state = Player.Current.Gifts.GuildGiftState[j].Value;
								break;
							}
						}
					}

					if (state != 2)
					{
						// The state is written onto the stored GiftOffer objects themselves, so
						// Gifts shows it afterwards too.
						Gifts[i].State = state;
						givenGifts.Add(Gifts[i]);
					}
				}
			}
			return givenGifts.ToArray();
		}
	}

	#endregion

	[StringKey("S1")] public long Honor	{ get { return this._Honor; }		set { this._SetProperty("Honor", ref _Honor, value); } }
	[StringKey("S16")] public long ArenaPoints	{ get { return this._ArenaPoints; }	set { this._SetProperty("ArenaPoints", ref _ArenaPoints, value); } }

	[Singleton]
	public bool IsSelected
	{
		get
		{
			return this._IsSelected;
		}
		set
		{
			_SetProperty("IsSelected", ref _IsSelected, value);
		}
	}

	[Singleton]
	public Continent Continent
	{
		get
		{
			// Continent resolved from this guild's Id through WorldMap.GetContinentById.
			return WorldMap.Current.GetContinentById(Id);
		}
	}

	/// <summary>
	/// Empty guild item
	/// </summary>
	[Singleton]
	public static Guild EmptyItem
	{
		// Created on first use and then shared, so every caller gets the same instance.
		get
		{
			if (_EmptyItem == null)
				_EmptyItem = new Guild() { stateCode = 2 };
			return _EmptyItem;
		}
	}

	/// <summary>
	/// Loading guild item
	/// </summary>
	[Singleton]
	public static Guild LoadingItem
	{
		get
		{
			if (_LoadingItem == null)
				_LoadingItem = new Guild() { stateCode = 1 };
			return _LoadingItem;
		}
	}

	/// <summary>
	/// Merges a newer copy of the same guild; an object that is not a Guild, or that has a
	/// different Id, is ignored entirely.
	/// </summary>
	public void Assign(object other)
	{
		Guild otherGuild = other as Guild;
		if (otherGuild != null && otherGuild.Id == this.Id)
		{
			// Fields that are not listed below, such as Power, TempleTime or Medals, keep their
			// current values.
			BeginUpdate();
			Name = otherGuild.Name;
			ShortCode = otherGuild.ShortCode;
			GiftScore = otherGuild.GiftScore;
			Fund = otherGuild.Fund;
			CoA = otherGuild.CoA;
			Language = otherGuild.Language;
			Leader = otherGuild.Leader;
			JoinType = otherGuild.JoinType;
			PowerLvRequired = otherGuild.PowerLvRequired;
			Description = otherGuild.Description;
			MemberCount = otherGuild.MemberCount;
			ApplicantCount = otherGuild.ApplicantCount;
			Bulletin = otherGuild.Bulletin;
			NextBoradcast = otherGuild.NextBoradcast;
			Faction = otherGuild.Faction;
			Honor = otherGuild.Honor;
			ArenaPoints = otherGuild.ArenaPoints;
			GuildColor = otherGuild.GuildColor;

			OriginFaction = otherGuild.OriginFaction;
			ArenaSignupDate = otherGuild.ArenaSignupDate;
			CurrentContinentID = otherGuild.CurrentContinentID;
			GuildFlag = otherGuild.GuildFlag;

			// Null arrays in the source keep the current values rather than clearing them; Gifts
			// goes through its setter again, so the player filter is applied again.
			if (otherGuild.Bonus != null)
			{
				Bonus = otherGuild.Bonus;
			}

			if (otherGuild.Technology != null)
			{
				Technology = otherGuild.Technology;
			}

			if (otherGuild.Gifts != null)
			{
				Gifts = otherGuild.Gifts;
			}

			if (otherGuild.members.Count > 0) // Only update when having members
			{
				MembersArray = otherGuild.MembersArray;
			}
			
			EndUpdate();
		}
	}

	/// <summary>
	/// Sends the guild Id and the favorite flag, in the same settings body, to two separate
	/// requests.
	/// </summary>
	public void SendSelected(bool favorite)
	{
		new GuildUpdateRequest().WithRequest(new SettingsRequest() { Value = this.Id, Enabled = favorite });
		new ChatHistoryRequest2().WithRequest(new SettingsRequest() { Value = this.Id, Enabled = favorite });
	}

	/// <summary>
	/// Only forwards to SendSelected with the same flag.
	/// </summary>
	public void LoadConstructionContributionInfos(bool favorite)
	{
		SendSelected(favorite);
	}

	/// <summary>
	/// Both this and NotifyMembersChanged raise the same GuildMemberCount change.
	/// </summary>
	public void NotifyGuildChanged()
	{
		_NotifyPropertyChanged("GuildMemberCount");
	}

	public void NotifyMembersChanged()
	{
		_NotifyPropertyChanged("GuildMemberCount");
	}

	/// <summary>
	/// Marks the member list as stale and raises GuildMemberReplace; the next MembersArray
	/// assignment clears the flag.
	/// </summary>
	public void MarkMembersDirty()
	{
		membersDirty = true;
		_NotifyPropertyChanged("GuildMemberReplace");
	}

	/// <summary>
	/// Returns null rather than throwing when Technology is null or the index is past its end.
	/// </summary>
	public SkillProgress GetTechnology(int index)
	{
		SkillProgress res = null;
		if(Technology != null && index < Technology.Length )
		{
			res = Technology[index];
		}
		return res;
	}

	/// <summary>
	/// Response handler for RequestJoinGuild: on success it shows the application-sent message, and
	/// before that it tracks the time since the player registered when the response reports a
	/// cooldown.
	/// </summary>
	private static void OnApplyGuildComplete(PlayerSyncResponse response, ManagedSocket socket)
	{
		if (BaseResponse.SUCCESS(response))
		{
			if (response.HasCooldown)
				AnalyticsTracker2.GetInstance().TrackElapsedSpan(ServerClock.GetServerNow() - Player.Current.registeredAt);

			MessageDialog2.ShowMessage(Localization.Get("guild_application_sent"));
		}
	}

	public static void JoinGuildAsUser(Player player)
	{
		RequestLordJoin(LordInfo.FromUser(player));
	}

	/// <summary>
	/// Checks run in order: the current player needs guild permission 2, the target must share the
	/// player's faction, and the target must not already be in a guild; the first failing check
	/// shows its error and nothing is sent.
	/// </summary>
	public static void RequestLordJoin(LordInfo member)
	{
		JoinContext context = new JoinContext();
		context.lordInfo = member;
		if (Player.Current.HasGuildPermission(2))
		{
			if (member.Faction == Player.Current.Faction)
			{
				if (member.GuildInfo == null)
				{
					// The body carries the inviter's guild id as Build and the target's user id as
					// Platform; the context keeps the target so the success message can use their
					// name.
					new GuildInfoRequest().WithRequest(
						new ProfileUpdateRequest()
						{
							Build = Player.Current.GuildInfo.GuildID,
							Platform = member.UserID
						}).SetDeferredHandler(context.OnInviteResponse);
				}
				else
				{
					MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_ALREADY_JOINED_OTHER);
				}
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_DIFFERENT_FACTION);
			}
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
		}
	}

	/// <summary>
	/// Applies to any guild whose JoinType is not 2, as long as the faction matches and the
	/// player's Level reaches PowerLvRequired; a level equal to the requirement passes.
	/// </summary>
	public static void RequestJoinGuild(Guild guild)
	{
		if (guild.JoinType != 2)
		{
			if (guild.Faction == Player.Current.Faction)
			{
				if (Player.Current.Level >= guild.PowerLvRequired)
				{
					new CityMapRequest().WithRequest(
						new ProfileUpdateRequest()
						{ Build = guild.Id }).SetDeferredHandler(
						OnApplyGuildComplete);
				}
				else
				{
					MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NOT_ENOUGH_FAME);
				}
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_DIFFERENT_FACTION);
			}
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_JOIN_CLOSED);
		}
	}

	/// <summary>
	/// Only JoinType 0 is accepted here, so a type 1 guild shows the join-closed error even though
	/// RequestJoinGuild would allow it.
	/// </summary>
	public static void RequestJoinGuildThen(Guild guild, Action callback)
	{
		LeaveContext context = new LeaveContext();
		context.onComplete = callback;
		if (guild.JoinType == 0)
		{
			if (guild.Faction == Player.Current.Faction)
			{
				if (Player.Current.Level >= guild.PowerLvRequired)
				{
					// On success, LeaveContext stores the new guild and guild info on the player
					// and then calls the callback; on failure, the callback is never called.
					new Record918Table().WithRequest(new ProfileUpdateRequest() { Build = guild.Id }).SetDeferredHandler(context.OnJoinResponse);
				}
				else
				{
					MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NOT_ENOUGH_FAME);
				}
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_DIFFERENT_FACTION);
			}
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_JOIN_CLOSED);
		}
		
	}

	/// <summary>
	/// Maps status codes 0 to 5 to localized text; any other value returns an empty string.
	/// </summary>
	public static string GetRankName(int state)
	{
		string buttonStr = string.Empty;

		switch (state)
		{
			case 0:
				buttonStr = Localization.Get("guild_status_none");
				break;
			case 1:
				buttonStr = Localization.Get("guild_status_apply");
				break;
			case 2:
				buttonStr = Localization.Get("guild_status_applied");
				break;
			case 3:
				buttonStr = Localization.Get("guild_status_recruit");
				break;
			case 4:
				buttonStr = Localization.Get("guild_status_declared");
				break;
			case 5:
				buttonStr = Localization.Get("guild_status_invited");
				break;
		}
		return buttonStr;
	}

	/// <summary>
	/// Returns an untranslated localization key for codes 0 to 5; any other value gives null, not
	/// an empty string.
	/// </summary>
	public static string GetRankKey(int state)
	{
		string rankString = null;
		switch (state)
		{
			case 5:
				rankString = "guild_member_leader";
				break;
			case 4:
				rankString = "guild_member_vice_leader";
				break;
			case 3:
				rankString = "guild_member_manager";
				break;
			case 2:
				rankString = "guild_member_member";
				break;
			case 1:
				rankString = "guild_applicant";
				break;
			case 0:
				rankString = "guild_member_not_member";
				break;
		}

		return rankString;
	}

	/// <summary>
	/// The codes match JoinType: 2 is what RequestJoinGuild treats as closed, and 0 is the only
	/// type RequestJoinGuildThen accepts.
	/// </summary>
	public static string GetJoinTypeText(int type)
	{
		string res = string.Empty;
		switch (type)
		{
			case 0:
				res = Localization.Get("guild_join_auto");
				break;
			case 1:
				res = Localization.Get("guild_join_direct");
				break;
			case 2:
				res = Localization.Get("guild_join_manual");
				break;
		}
		return res;
	}

	private sealed partial class JoinContext
	{
		/// <summary>
		/// The invited lord, kept so OnInviteResponse can put their name in the success message.
		/// </summary>
		internal LordInfo lordInfo;

		internal void OnInviteResponse(PlayerSyncResponse response, ManagedSocket socket)
		{
			if (BaseResponse.SUCCESS(response))
			{
				MessageDialog2.ShowMessage(string.Format(Localization.Get("guild_invite_sent"), lordInfo.Name));
			}
		}
	}

	private sealed partial class LeaveContext
	{
		/// <summary>
		/// May be null, in which case it is skipped.
		/// </summary>
		internal Action onComplete;

		internal void OnJoinResponse(PlayerSyncResponse response, ManagedSocket socket)
		{
			if (BaseResponse.SUCCESS(response))
			{
				// Player state is updated before the callback runs, so the callback sees the new
				// guild.
				Player.Current.CurrentGuild = response.Troops;
				Player.Current.GuildInfo = response.Guild;
				if (onComplete != null)
				{
					onComplete();
				}
			}
		}
	}
}
