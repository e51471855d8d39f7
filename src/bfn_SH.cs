/*
 * Holds serialized game data for modes and unit stats, together with the Unity UI and service code
 * that reads player and city state. GameModeInfo and UnitStats are filled through their
 * StringKey-tagged fields; their derived properties turn flag bits and raw integers scaled by 1000
 * into booleans and Fix64 values, and UnitStats builds a fallback BattleUnit when no indexed one
 * exists. The request classes only bind a number and a string to ServerRequest. PvpDialog,
 * MessageDialog3, PrefabSlotControl and BadgeItemControl look up named child objects, attach click
 * handlers and redraw themselves from the data they hold. HelpshiftService keeps one lazily
 * created static instance whose tracker must be configured before the unread-count and hide calls
 * do anything.
 */
using System;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using SH;
using SH.GUI;
using SH.GUI.Dialog;
using SH.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Mineria.Network;
using Component = UnityEngine.Component;

/// <summary>
/// Each boolean property below tests one bit of Flags, so several can be true at once; for example
/// Flags = 1025 makes both IsSolo (bit 1) and IsTeam (bit 1024) true.
/// </summary>
public sealed class GameModeInfo
{
	[StringKey("A")]
	public string Code;
	[StringKey("B")]
	public int Tier;
	[StringKey("C")]
	public int Order;
	[StringKey("D")]
	public int Rank;
	[StringKey("E")]
	public ProgressTable Rules;
	[StringKey("G")]
	public string[] Members;
	[StringKey("H")]
	public string NameKey;
	[StringKey("I")]
	public string DescriptionKey;
	[StringKey("J")]
	public string IconName;
	[StringKey("K")]
	public int Flags;
	[StringKey("M")]
	public int SortIndex;
	[StringKey("P")]
	public string[][] TeamGroups;
	[StringKey("W")]
	public string Category;
	[StringKey("AA")]
	public string Alias;
	
	public GameModeInfo()
	{
	}

	[Singleton]
	public string SubtitleKey { get { return this.Alias; } }
	
	[Singleton]
	public string Name
	{
		get
		{
			return Localization.Get( this.NameKey );
		}
	}
	
	[Singleton]
	public bool IsSolo
	{
		get
		{
			return ( this.Flags & 1 ) > 0;
		}
	}
	
	[Singleton]
	public bool IsGuild
	{
		get
		{
			return ( this.Flags & 2 ) > 0;
		}
	}
	
	[Singleton]
	public bool IsKingdom
	{
		get
		{
			return ( this.Flags & 4 ) > 0;
		}
	}
	
	[Singleton]
	public bool IsArena
	{
		get
		{
			return ( this.Flags & 8 ) > 0;
		}
	}
	
	[Singleton]
	public bool IsLeaderboard
	{
		get
		{
			return ( this.Flags & 16 ) > 0;
		}
	}
	
	[Singleton]
	public bool IsInvasion
	{
		get
		{
			return ( this.Flags & 64 ) > 0;
		}
	}
	
	[Singleton]
	public bool IsFortressOpen
	{
		get
		{
			return ( this.Flags & 256 ) > 0;
		}
	}
	
	[Singleton]
	public bool IsTempleOpen
	{
		get
		{
			return ( this.Flags & 128 ) > 0;
		}
	}
	
	[Singleton]
	public bool IsTeam
	{
		get
		{
			return ( this.Flags & 1024 ) > 0;
		}
	}
	
	[Singleton]
	public bool NoGuildMemberContribution
	{
		get
		{
			return ( this.Flags & 8388608 ) > 0;
		}
	}
	
	/// <summary>
	/// Returns true only for team modes that have TeamGroups, and only when a single group holds
	/// both names. The loop stops at the first such group. Passing the same name twice returns true
	/// if that name is in any group.
	/// </summary>
	public bool AreInSameTeam(string first, string second)
	{
		bool result = false;
		if ( this.IsTeam && this.TeamGroups != null )
		{
			for ( int i = 0; i < this.TeamGroups.Length && !result; i++ )
			{
				result = ( Array.IndexOf( this.TeamGroups[i], first ) >= 0 && Array.IndexOf( this.TeamGroups[i], second ) >= 0 );
			}
		}
		return result;
	}
	
	/// <summary>
	/// Both names must be in Members, and Members must not be null or Array.IndexOf throws. In team
	/// modes the pair must also be on different teams: with groups {a,b} and {c}, the pair (a,c)
	/// gives true and (a,b) gives false.
	/// </summary>
	public bool ContainsMemberPair(string first, string second)
	{
		bool flag = Array.IndexOf( this.Members, first ) >= 0 && Array.IndexOf( this.Members, second ) >= 0;
		if ( flag && this.IsTeam )
		{
			flag = !this.AreInSameTeam( first, second );
		}
		return flag;
	}
	
	/// <summary>
	/// Scans Rules.Extras in order and returns the Reward of the first entry whose
	/// MinLevel..MaxLevel range includes level, with both ends counted; a range of 10..20 matches
	/// level 20. Returns null when nothing matches or Extras is null. Rules itself must not be
	/// null.
	/// </summary>
	public GiftOffer FindRuleForLevel(int level)
	{
		GiftOffer result = null;
		if ( this.Rules.Extras != null )
		{
			for ( int i = 0; i < this.Rules.Extras.Length; i++ )
			{
				if ( this.Rules.Extras[i].MinLevel <= level && level <= this.Rules.Extras[i].MaxLevel )
				{
					result = this.Rules.Extras[i].Reward;
					break;
				}
			}
		}
		return result;
	}
}

public sealed class UnitStats : ICloneable
{
	[StringKey("A")]
	public long RawHealth;
	[StringKey("B")]
	public long RawAttackPower;
	[StringKey("C")]
	public int AttackInterval;
	[StringKey("D")]
	public int Range;
	[StringKey("E")]
	public int UnitType;
	[StringKey("F")]
	public int MoveSpeed;
	[StringKey("G")]
	public int Radius;
	[StringKey("H")]
	public int Cooldown;
	[StringKey("I")]
	public int Price;
	[StringKey("J")]
	public int TargetKind;
	[StringKey("K")]
	public int Pierce;
	[StringKey("L")]
	public long[] ScalingByIndex;
	[StringKey("M")]
	public long RawDefense;
	/// <summary>
	/// Filled only through the VSBuilding_Raw setter; maps a target type to a multiplier scaled by
	/// 1000, which ScaleDamage reads.
	/// </summary>
	[Singleton]
	private Dictionary<long, long> buildingScaling;
	[StringKey("O")]
	public Troop[] Troops;
	[StringKey("P")]
	public BattleUnit[] AttackInfos;
	[Singleton]
	private BattleUnit defaultAttackInfo;
	[StringKey("Q")]
	public long RawHealthOverride;
	[StringKey("R")]
	public int Projectiles;
	[StringKey("S")]
	public int Duration;
	[StringKey("T")]
	public int Pattern;
	[StringKey("U")]
	public int WindupTime;
	[StringKey("V")]
	public int Delay;
	
	public UnitStats()
	{
	}
	
	/// <summary>
	/// Integer division drops the fraction, so a RawHealth of 1999 gives 1.
	/// </summary>
	[Singleton]
	public long Health
	{
		get
		{
			return this.RawHealth / 1000L;
		}
	}
	
	/// <summary>
	/// A non-zero RawHealthOverride is used as it is, with no division by 1000. Otherwise RawHealth
	/// is divided, so 250000 gives 250.
	/// </summary>
	[Singleton]
	public Fix64 UnitHealth
	{
		get
		{
			return ( this.RawHealthOverride == 0L ) ? ( (Fix64)this.RawHealth / (Fix64)1000 ) : (Fix64)this.RawHealthOverride;
		}
	}
	
	[Singleton]
	public Fix64 Attack_Power
	{
		get
		{
			return (Fix64)this.RawAttackPower / (Fix64)1000;
		}
	}
	
	[Singleton]
	public Fix64 Defense
	{
		get
		{
			return (Fix64)this.RawDefense / (Fix64)1000;
		}
	}
	
	/// <summary>
	/// Serialized form of buildingScaling as [key, value] pairs in dictionary enumeration order; an
	/// unset dictionary gives an empty array.
	/// </summary>
	[StringKey("N")]
	public long[][] VSBuilding_Raw
	{
		get
		{
			List<long[]> list = new List<long[]>();
			if ( this.buildingScaling != null )
			{
				foreach ( KeyValuePair<long, long> keyValuePair in this.buildingScaling )
				{
					list.Add( new long[]
					{
						keyValuePair.Key,
						keyValuePair.Value
					} );
				}
			}
			return list.ToArray();
		}
		// Replaces the whole dictionary. Every inner array needs at least two elements, and a
		// repeated key makes Dictionary.Add throw, so duplicate target types are rejected.
		set
		{
			this.buildingScaling = new Dictionary<long, long>();
			for ( int i = 0; i < value.Length; i++ )
			{
				this.buildingScaling.Add( value[i][0], value[i][1] );
			}
		}
	}
	
	/// <summary>
	/// Built once under a lock on this, with a second null check inside so that concurrent first
	/// calls create only one instance. Its fields are copied from the stats at that moment, so
	/// later changes to those fields do not reach it. The mapping is not one to one by name; for
	/// example, Defense receives Range and Health receives Radius.
	/// </summary>
	[Singleton]
	public BattleUnit DefaultAttackInfo
	{
		get
		{
			if ( this.defaultAttackInfo == null )
			{
				lock ( this )
				{
					if ( this.defaultAttackInfo == null )
					{
						this.defaultAttackInfo = new BattleUnit
						{
							UnitId = 0,
							MaxHealth = -1,
							DisplayName = "block_norm@" + "SH.GUI.Dialog",
							PowerRaw = this.RawAttackPower,
							Attack = this.AttackInterval,
							Defense = this.Range,
							UnitKind = this.UnitType,
							Speed = this.MoveSpeed,
							Health = this.Radius,
							Range = this.Pierce,
							Troops = this.Troops,
							AttackFlags = this.Projectiles,
							Slot = this.WindupTime,
							Tier = this.Delay
						};
					}
				}
			}
			return this.defaultAttackInfo;
		}
	}
	
	/// <summary>
	/// An index at or past the end, or a null AttackInfos, falls back to DefaultAttackInfo. Only
	/// the upper bound is checked, so the index must not be negative.
	/// </summary>
	[Singleton]
	public BattleUnit GetAttackInfo(int index)
	{
		BattleUnit result;
		if ( this.AttackInfos != null && index < this.AttackInfos.Length )
		{
			result = this.AttackInfos[index];
		}
		else
		{
			result = this.DefaultAttackInfo;
		}
		return result;
	}
	
	/// <summary>
	/// MemberwiseClone copies all fields, and then Troops and AttackInfos are rebuilt element by
	/// element. The clone still shares the buildingScaling dictionary, the ScalingByIndex array and
	/// any defaultAttackInfo already built with the original.
	/// </summary>
	public object Clone()
	{
		UnitStats clone = (UnitStats)base.MemberwiseClone();
		if ( this.Troops != null )
		{
			clone.Troops = new Troop[this.Troops.Length];
			for ( int i = 0; i < this.Troops.Length; i++ )
			{
				clone.Troops[i] = ResourceHelper.CloneValue<Troop>( this.Troops[i] );
			}
		}
		if ( this.AttackInfos != null )
		{
			clone.AttackInfos = new BattleUnit[this.AttackInfos.Length];
			for ( int j = 0; j < this.AttackInfos.Length; j++ )
			{
				clone.AttackInfos[j] = ResourceHelper.CloneValue<BattleUnit>( this.AttackInfos[j] );
			}
		}
		return clone;
	}
	
	/// <summary>
	/// The multiply and divide by 1000 cancel, so the result is RawAttackPower / AttackInterval;
	/// 20000 and 500 give 40. An AttackInterval of zero gives infinity or NaN in float arithmetic,
	/// not an exception.
	/// </summary>
	[Singleton]
	public float DPS
	{
		get
		{
			return (float)this.RawAttackPower * 1000f / (float)this.AttackInterval / 1000f;
		}
	}
	
	[Singleton]
	public bool IsTrap
	{
		get
		{
			return this.UnitType == 3;
		}
	}
	
	[Singleton]
	public bool IsSuicide
	{
		get
		{
			return this.UnitType == 3 || this.UnitType == 8;
		}
	}
	
	[Singleton]
	public bool IsArmyStation
	{
		get
		{
			return this.UnitType == 4;
		}
	}
	
	/// <summary>
	/// Kind 2 matches any unit; kinds 0 and 1 need an equal TargetKind; every other kind returns
	/// false.
	/// </summary>
	public bool MatchesTargetKind(int kind)
	{
		bool result = false;
		switch ( kind )
		{
		case 0:
			result = ( this.TargetKind == 0 );
			break;
		case 1:
			result = ( this.TargetKind == 1 );
			break;
		case 2:
			result = true;
			break;
		}
		return result;
	}
	
	public Fix64 GetDamageForLevel(int targetType)
	{
		return this.ScaleDamage( targetType, this.DefaultAttackInfo );
	}
	
	/// <summary>
	/// Starts from the attack's PowerRaw. Base unit types use the per-building multiplier when one
	/// exists. Other types are first mapped with ToBaseUnitId and then use ScalingByIndex when the
	/// index is in range. A missing multiplier leaves the power unscaled. The final division by
	/// 1000 turns raw into real units: PowerRaw 50000 with a multiplier of 1500 gives 50000 × 1.5 /
	/// 1000 = 75.
	/// </summary>
	public Fix64 ScaleDamage(int targetType, BattleUnit attackInfo)
	{
		Fix64 fix = (Fix64)attackInfo.PowerRaw;
		if ( MarchCommandFactory.IsBaseUnitType( targetType ) )
		{
			if ( this.buildingScaling != null && this.buildingScaling.ContainsKey( (long)targetType ) )
			{
				fix *= (Fix64)this.buildingScaling[(long)targetType] / (Fix64)1000;
			}
		}
		else if ( this.ScalingByIndex != null )
		{
			targetType = MarchCommandFactory.ToBaseUnitId( targetType );
			if ( 0 <= targetType && targetType < this.ScalingByIndex.Length )
			{
				fix *= (Fix64)this.ScalingByIndex[targetType] / (Fix64)1000;
			}
		}
		return fix / (Fix64)1000;
	}
	
	/// <summary>
	/// Reads UnitKind from DefaultAttackInfo, which was copied from UnitType, not from any entry in
	/// AttackInfos. Kinds not listed give an empty string.
	/// </summary>
	[Singleton]
	public string AttackType_String
	{
		get
		{
			string result = string.Empty;
			switch ( this.DefaultAttackInfo.UnitKind )
			{
			case 0:
				result = Localization.Get( "tid_DPSTypeMelee" );
				break;
			case 1:
			case 2:
			case 3:
			case 8:
				result = Localization.Get( "tid_DPSTypeRanged" );
				break;
			}
			return result;
		}
	}
	
	/// <summary>
	/// Switches on DefaultAttackInfo.Speed, which holds MoveSpeed; values outside 0 to 2 give an
	/// empty string.
	/// </summary>
	[Singleton]
	public string AttackTarget_String
	{
		get
		{
			string result = string.Empty;
			switch ( this.DefaultAttackInfo.Speed )
			{
			case 0:
				result = Localization.Get( "tid_DPSTypeGround" );
				break;
			case 1:
				result = Localization.Get( "tid_DPSTypeAir" );
				break;
			case 2:
				result = Localization.Get( "tid_DPSTypeGroundAir" );
				break;
			}
			return result;
		}
	}
	
	/// <summary>
	/// Switches on DefaultAttackInfo.Health, which holds Radius; only 1 and 2 produce text.
	/// </summary>
	[Singleton]
	public string AttackPreference_String
	{
		get
		{
			string result = string.Empty;
			switch ( this.DefaultAttackInfo.Health )
			{
			case 1:
				result = Localization.Get( "tid_DPSTypeNonDefense" );
				break;
			case 2:
				result = Localization.Get( "tid_DPSTypeSingle" );
				break;
			}
			return result;
		}
	}
}

public sealed class PvpRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
	/// <summary>
	/// Binds the request and response types to the number and string given to the base constructor.
	/// </summary>
	public PvpRequest() : base(934, "cm_mshop_2_19")
	{
	}
}

public sealed class ArmyResponse : BaseResponse
{
	[StringKey("A")]
	public Army MainArmy;
	[StringKey("B")]
	public Army[] Armies;
	[StringKey("C")]
	public string Message;
	
	public ArmyResponse()
	{
	}
}

public sealed class GuildRequest : ServerRequest<TroopTransferRequest, ArmyBattleResponse>
{
	public GuildRequest() : base(517, "cm_mshop_12_1")
	{
	}
}

/// <summary>
/// Collects bytes in a MemoryStream until the three-argument Push drains them into a caller's
/// array.
/// </summary>
public sealed class MemoryBuffer : IByteTransfer
{
	private readonly MemoryStream stream = new MemoryStream();
	
	public MemoryBuffer()
	{
	}
	
	public string GetName()
	{
		return "AndroidApkBackupWriter" + "frameworkandroid-utility-iabhelper";
	}
	
	public int Peek()
	{
		return 0;
	}
	
	public int GetLength()
	{
		return (int)this.stream.Length;
	}
	
	public void Push(byte value)
	{
		this.stream.WriteByte( value );
	}
	
	public void Push(byte[] buffer, int offset, int count)
	{
		this.stream.Write( buffer, offset, count );
	}
	
	/// <summary>
	/// Copies everything written so far into destination at offset, empties the buffer and returns
	/// the byte count. The destination must have room for all of it or CopyTo throws and the buffer
	/// is not cleared.
	/// </summary>
	public int Push(byte[] destination, int offset)
	{
		byte[] array = this.stream.ToArray();
		array.CopyTo( destination, offset );
		this.Clear();
		return array.Length;
	}
	
	/// <summary>
	/// SetLength(0) also moves the stream position back to 0, so the next write starts at the
	/// beginning.
	/// </summary>
	public void Clear()
	{
		this.stream.SetLength( 0L );
	}
}

/// <summary>
/// The static instance stays null until EnsureConfigured runs. Until then GetUnreadCount returns 0
/// and Hide does nothing.
/// </summary>
public sealed class HelpshiftService
{
	private AnalyticsTracker tracker;
	private static HelpshiftService instance;
	
	public HelpshiftService()
	{
	}
	
	/// <summary>
	/// The tracker is fetched and set up only on the first call. Every call after that rebuilds the
	/// tag list and pushes current player properties again. Player.Current must not be null here.
	/// </summary>
	private void Configure()
	{
		if ( this.tracker == null )
		{
			this.tracker = AnalyticsTracker.GetInstance();
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add( "user-id", "mergewar" + "cell-op" );
			dictionary.Add( "character-name", "demoniclord" + "help-me" );
			this.tracker.LogEventWithDetails( "", "WASD", "helpshift-key", dictionary );
			this.tracker.CountEvents( true );
		}
		List<string> list = new List<string>();
		// Picks one rating tier by strict thresholds: a score of 100 falls in the over-99 branch,
		// while exactly 99 falls in the over-0 branch.
		if ( Player.Current.ratingScore > 490f )
		{
			list.Add( "creditpay" + "two" );
		}
		else if ( Player.Current.ratingScore > 99f )
		{
			list.Add( "creditpay" + "one" );
		}
		else if ( Player.Current.ratingScore > 0f )
		{
			list.Add( "creditpay" + "nonzero" );
		}
		else
		{
			list.Add( "creditpay" + "zero" );
		}
		// Whole days since registration choose the activity tag; for example, 10 days matches the
		// at-least-8 branch, and 3 days falls through to the last branch.
		TimeSpan timeSpan = ServerClock.GetServerNow() - Player.Current.registeredAt;
		if ( timeSpan.Days >= 31 )
		{
			list.Add( "activeplayer" + "thirty" );
		}
		else if ( timeSpan.Days >= 15 )
		{
			list.Add( "activeplayer" + "fifteen" );
		}
		else if ( timeSpan.Days >= 8 )
		{
			list.Add( "activeplayer" + "seven" );
		}
		else if ( timeSpan.Days >= 4 )
		{
			list.Add( "activeplayer" + "three" );
		}
		else
		{
			list.Add( "activeplayer" + "regular" );
		}
		Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
		dictionary2.Add( "enable-inbox-popup", list.ToArray() );
		dictionary2.Add( "rpg-game-language", Mineria.GUI.LocalizationLanguage.CurrentLanguage );
		dictionary2.Add( "cityhall-level", Player.Current.MainCity.CityHall.Level );
		dictionary2.Add( "level-at-last-scan", Player.Current.Level );
		this.tracker.LogMessage( Player.Current.Id );
		this.tracker.LogEventValue( Player.Current.Name, Player.Current.secondaryId );
		this.tracker.ResetTimerWithProperties( dictionary2 );
	}
	
	/// <summary>
	/// Creates the shared instance on first use. It calls Configure every time, so player
	/// properties are refreshed on each call.
	/// </summary>
	private static void EnsureConfigured()
	{
		if ( HelpshiftService.instance == null )
		{
			HelpshiftService.instance = new HelpshiftService();
		}
		HelpshiftService.instance.Configure();
	}
	
	public static int GetUnreadCount()
	{
		int result = 0;
		if ( HelpshiftService.instance != null )
		{
			result = HelpshiftService.instance.tracker.CountEvents( false );
		}
		return result;
	}
	
	/// <summary>
	/// Configures only when there is a current player whose lastLoginAt is later than the server's
	/// current time.
	/// </summary>
	public static void ShowOnExpiry()
	{
		if ( Player.Current != null && Player.Current.lastLoginAt > ServerClock.GetServerNow() )
		{
			HelpshiftService.EnsureConfigured();
		}
	}
	
	public static void Hide()
	{
		if ( HelpshiftService.instance != null )
		{
			HelpshiftService.instance.tracker.CountEvents( true );
		}
	}
	
	/// <summary>
	/// Configures first, so instance and tracker are set before SetUserProperties. The value sent
	/// depends on the EnableHelpshiftContactUs setting.
	/// </summary>
	public static void ShowContactUs(IHostingDialog host)
	{
		HelpshiftService.EnsureConfigured();
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add( "high-spender-linkage-id", ( !GameSettings2.Current.EnableHelpshiftContactUs ) ? "backhaulednetstat" + "occopted" : "blackjgrep" + "chiralres" );
		HelpshiftService.instance.tracker.SetUserProperties( dictionary );
	}
}

/// <summary>
/// Shows one ChatMessageData as icon, background and two localized labels, and shows its footer
/// text in a message dialog when clicked.
/// </summary>
public sealed class PrefabSlotControl : UIControl
{
	private UIPrefabLoader iconLoader;
	private UIPrefabLoader backgroundLoader;
	private UILabel descriptionLabel;
	private UILabel progressLabel;
	private ChatMessageData data;
	
	public PrefabSlotControl(GameObject uiObject) : base("CountBasedRewardEntry" + "Dialog", uiObject)
	{
		this.iconLoader = base.UIObject.GetComponent<UIPrefabLoader>();
		this.backgroundLoader = base.UIObject.GetChild<UIPrefabLoader>( "background" + "shop_achievement_completed.ckae" );
		this.descriptionLabel = base.UIObject.GetChild<UILabel>( new object[]
		{
			"rewardDesc" + "whileTimestamp",
			"label" + "img_portrait_reward_border"
		} );
		this.progressLabel = base.UIObject.GetChild<UILabel>( "progressRemain" + "img_technologytree_slot_e.png" );
		base.UIObject.GetEventListener().onClick = new UIEventListener.VoidDelegate( this.OnClick );
	}
	
	public ChatMessageData GetItem()
	{
		return this.data;
	}
	
	/// <summary>
	/// Stores the item and redraws at once. Passing null keeps whatever was last drawn, because
	/// Refresh skips null data.
	/// </summary>
	public void SetItem(ChatMessageData value)
	{
		this.data = value;
		this.Refresh();
	}
	
	private void Refresh()
	{
		if ( this.data != null )
		{
			this.iconLoader.Prefab = this.data.Subtitle;
			this.backgroundLoader.Prefab = this.data.Title;
			this.descriptionLabel.text = (( this.data.HeadlinePhrase != null ) ? this.data.HeadlinePhrase.Localize() : string.Empty);
			this.progressLabel.text = (( this.data.BodyPhrase != null ) ? this.data.BodyPhrase.Localize() : string.Empty);
		}
	}
	
	/// <summary>
	/// Localizes the footer and shows a message only when the result is not empty; phrases that
	/// localize to empty text are ignored.
	/// </summary>
	private void OnClick(GameObject sender)
	{
		if ( this.data != null && this.data.FooterPhrase != null )
		{
			string text = this.data.FooterPhrase.Localize();
			if ( !string.IsNullOrEmpty( text ) )
			{
				MessageDialog2.ShowMessage( this.data.FooterPhrase.Localize() );
			}
		}
	}
}

public sealed class BadgeItemControl : InventoryItemPanel, IVirtualizedBadge
{
	private UIWidget widget;
	
	public BadgeItemControl(GameObject uiObject) : base(uiObject)
	{
		this.widget = base.UIObject.GetComponent<UIWidget>();
	}
	
	public int Index { get; set; }
	
	public int Total { get; set; }
	
	public UIWidget Item
	{
		get
		{
			return this.widget;
		}
	}
	
	/// <summary>
	/// The getter returns the UIWidget whenever one was found at construction, and falls back to
	/// GetInfo only when it is null. The setter sends ItemData and Item to their matching setters
	/// and ignores null and any other type.
	/// </summary>
	public object Data
	{
		get
		{
			return ( this.Item != null ) ? (object)this.Item : this.GetInfo();
		}
		set
		{
			if ( value is ItemData )
			{
				this.SetInfo( value as ItemData );
			}
			else if ( value is SH.Model.Item )
			{
				this.SetItem( value as SH.Model.Item );
			}
		}
	}
}

/// <summary>
/// A full-screen hosted dialog showing city points, experience, energy, hero details and bonus
/// entries. It redraws whenever the city raises a matching property change.
/// </summary>
public sealed class PvpDialog : UIDialog, IHostedDialog, IHostedDialogBackAction, IDisposable
{
	private CityData city;
	private EntryListView bonusList;
	private static UIEventListener.VoidDelegate energyClickHandler;
	private static ValueCallback<Item> itemChosenCallback;
	
	public PvpDialog()
	{
	}
	
	public bool OnBack(IHostingDialog host)
	{
		return true;
	}
	
	/// <summary>
	/// When another dialog is pushed on top, this one is only hidden so that GoBack can show it
	/// again. When it is removed with nothing following, it is disposed.
	/// </summary>
	public void OnRemoved(IHostingDialog host, IHostedDialog next)
	{
		if ( next != null )
		{
			base.DialogObject.SetActive( false );
		}
		else
		{
			this.Dispose();
		}
	}
	
	public UIDialog Dialog
	{
		get
		{
			return this;
		}
	}
	
	public IHostedDialogBackAction BackAction
	{
		get
		{
			return this;
		}
	}
	
	/// <summary>
	/// Reactivates the hidden dialog, restores the host title and redraws, because city data may
	/// have changed while it was hidden.
	/// </summary>
	public IHostedDialog GoBack(IHostingDialog host, IHostedDialog previous)
	{
		base.DialogObject.SetActive( true );
		base._host.Title = Localization.Get( "momoner.thouleagen" + "smoothen.undevforest" );
		this.Refresh();
		return this;
	}
	
	public System.Type DialogType
	{
		get
		{
			return base.GetType();
		}
	}
	
	/// <summary>
	/// Must run before Refresh can work, because Refresh reads city and bonusList. The energy
	/// handler is a static delegate created once and shared by all instances. The city subscription
	/// made here is removed in _DestroyDialog.
	/// </summary>
	protected void _InitializeDialog(CityData data)
	{
		this.city = data;
		base._host.Title = Localization.Get( "momoner.thouleagen" + "smoothen.undevforest" );
		this.bonusList = new EntryListView( base.DialogObject.GetChild<UIWidget>( new object[]
		{
			"eventItemEntry" + "help_relicattribute.ckie",
			"label" + "img_premium_shop_price",
			"expBar" + "messageBoard",
			"controlsPanel" + "img_memento_btn_press.png"
		} ), "achievement" + "slidingIndicator" );
		this.bonusList.AddChangeHandler( new EntryListView.EntryHandler( this.OnEntryChanged ) );
		base.DialogObject.GetChild( new object[]
		{
			"eventItemEntry" + "help_relicattribute.ckie",
			"label" + "img_premium_shop_price",
			"expBar" + "messageBoard",
			"pvpBox",
			"pvpTitle" + "panel_channel_bar_middle"
		} ).GetEventListener().onClick = new UIEventListener.VoidDelegate( this.OnFirstTreeClick );
		base.DialogObject.GetChild( new object[]
		{
			"eventItemEntry" + "help_relicattribute.ckie",
			"label" + "img_premium_shop_price",
			"expBar" + "messageBoard",
			"pvpBox",
			"pvpLabel" + "econ.nerboniopt"
		} ).GetEventListener().onClick = new UIEventListener.VoidDelegate( this.OnSecondTreeClick );
		base.DialogObject.GetChild( new object[]
		{
			"eventItemEntry" + "help_relicattribute.ckie",
			"label" + "img_premium_shop_price",
			"expBar" + "messageBoard",
			"currentLevelExp" + "panel_common_selected.nine.png",
			"bar" + "pnl_dyn_sub_menu_02.png"
		} ).GetEventListener().onClick = new UIEventListener.VoidDelegate( this.OnExperienceBarClick );
		UIEventListener listener = base.DialogObject.GetChild( new object[]
		{
			"eventItemEntry" + "help_relicattribute.ckie",
			"label" + "img_premium_shop_price",
			"expBar" + "messageBoard",
			"energyBox" + "help_v.ckie",
			"bar" + "pnl_dyn_sub_menu_02.png"
		} ).GetEventListener();
		if ( PvpDialog.energyClickHandler == null )
		{
			PvpDialog.energyClickHandler = new UIEventListener.VoidDelegate( PvpDialog.OnEnergyBarClick );
		}
		listener.onClick = PvpDialog.energyClickHandler;
		this.Refresh();
		this.city.PropertyChanged += new PropertyChangedEventHandler( this.OnCityPropertyChanged );
	}
	
	/// <summary>
	/// Entries with a positive value are shown in green, and zero or negative ones in light gray.
	/// </summary>
	private void OnEntryChanged(MapLabelControl entry, int value)
	{
		entry.SetLabelColor( (float)value > 0f ? GameViewHelper.GetGreenColor() : GameViewHelper.GetLightGrayColor() );
	}
	
	/// <summary>
	/// Redraws only when the change names one of the listed properties, which avoids a full redraw
	/// on unrelated city updates.
	/// </summary>
	private void OnCityPropertyChanged(object sender, PropertyChangedEventArgs args)
	{
		PropertyNameCollection propertyNameCollection = new PropertyNameCollection( args );
		if ( propertyNameCollection.Contains( new object[]
		{
			"HeroBonus",
			"messageBoard",
			"bar" + "pnl_dyn_sub_menu_02.png",
			"panel_map_panel"
		} ) )
		{
			this.Refresh();
		}
	}
	
	/// <summary>
	/// Does nothing once the hero level reaches the number of level tiers. Otherwise it offers
	/// unexpired items with a positive amount that pass both attribute checks, or shows a message
	/// when there are none.
	/// </summary>
	private void ShowExperienceItems(UnityEngine.Rect area)
	{
		if ( Player.Current.MainHero.Level < LevelTable.Current.Tiers.Length )
		{
			List<ItemReward> list = new List<ItemReward>();
			for ( int i = 0; i < Player.Current.itemList.Count; i++ )
			{
				Item item = Player.Current.itemList[i];
				if ( item != null && !item.IsExpired && item.Amount > 0 && item.Info.HasAttributeValue( 2 ) && item.Info.HasAttributeValueEqual( 19, 4 ) )
				{
					list.Add( new ItemReward
					{
						Item = item
					} );
				}
			}
			if ( list.Count > 0 )
			{
				OptionsDialog dialog = OptionsDialog.ShowDialog( OptionsDialog.DialogMode.UseItem, list.ToArray(), 0, area );
				if ( PvpDialog.itemChosenCallback == null )
				{
					PvpDialog.itemChosenCallback = new ValueCallback<Item>( PvpDialog.OnItemChosen );
				}
				dialog.AddItemListener( PvpDialog.itemChosenCallback );
			}
			else
			{
				MessageDialog2.ShowMessage( Localization.Get( "bingblingdiscordedthene" + "ee.nodegemselated" ) );
			}
		}
	}
	
	/// <summary>
	/// Redraws every section from city and player data.
	/// </summary>
	private void Refresh()
	{
		UIWidget panel = base.DialogObject.GetChild<UIWidget>( new object[]
		{
			"eventItemEntry" + "help_relicattribute.ckie",
			"label" + "img_premium_shop_price",
			"expBar"
		} );
		long levelRange = 0L;
		panel.transform.localPosition = new Vector3( 0f, base._host.ViewRect.height / 2f, 0f );
		( (MonoBehaviour)panel ).GetChild<UILabel>( new object[]
		{
			"pvpBox" + "btn_churchofspeech_pray.ckie",
			"pvpTitle" + "panel_channel_bar_middle",
			"title" + "pnl_dyn_menu.png"
		} ).text = Localization.Format( "pvpPointFormat" + "momoner.quadpan.agethed.moanel.kangai"
		, new object[]
		{
			this.city.PvPPoints
		} );
		( (MonoBehaviour)panel ).GetChild<UILabel>( new object[]
		{
			"pvpBox" + "btn_churchofspeech_pray.ckie",
			"pvpLabel" + "econ.nerboniopt",
			"title" + "pnl_dyn_menu.png"
		} ).text = Localization.Format( "pvpPointFormat" + "momoner.quadpan.agethed.moanel.kangai"
		, new object[]
		{
			this.city.MonsterPoints
		} );
		UIProgressBar experienceBar = ( (MonoBehaviour)panel ).GetChild<UIProgressBar>( new object[]
		{
			"currentLevelExp" + "panel_common_selected.nine.png",
			"COUNT" + "panel_bdlt_campaign_close.png"
		} );
		// This value is replaced below in both branches. With NextLevelExperience at zero the
		// float division gives infinity or NaN and does not throw.
		experienceBar.value = Math.Min( 1f, (float)this.city.CurrentLevelExperience / (float)this.city.NextLevelExperience );
		( (MonoBehaviour)experienceBar ).GetChild<UILabel>( new object[]
		{
			"label" + "panel_vip_level_line.png"
		} ).text = this.city.Level.ToString();
		// Progress is measured within the current level: Experience 1500 with bounds 1000 and 2000
		// gives 500 / 1000, so the bar is half full.
		long levelProgress = this.city.Experience - this.city.CurrentLevelExperience;
		levelRange = this.city.NextLevelExperience - this.city.CurrentLevelExperience;
		if ( levelRange > 0L )
		{
			experienceBar.value = (float)levelProgress / (float)levelRange;
			( (MonoBehaviour)experienceBar ).GetChild<UILabel>( new object[]
			{
				"expBarLabel" + "beta"
			} ).text = string.Format( "expBarRegularFormat" + "agent.controlCaribbeantical", levelProgress, levelRange );
		}
		else
		{
			// A level range of zero or less shows a full bar and total experience in place of a
			// progress fraction.
			experienceBar.value = 1f;
			( (MonoBehaviour)experienceBar ).GetChild<UILabel>( new object[]
			{
				"expBarLabel" + "beta"
			} ).text = string.Format( "expBarInfiniteFormat" + "agent.controlCaribbeanprover", this.city.Experience );
		}
		UIProgressBar energyBar = ( (MonoBehaviour)panel ).GetChild<UIProgressBar>( new object[]
		{
			"energyBox" + "help_v.ckie",
			"COUNT" + "panel_bdlt_campaign_close.png"
		} );
		// Capped at 1 so stored energy above the maximum still fills the bar exactly once; a
		// Tier of zero gives infinity or NaN before the cap, not an exception.
		energyBar.value = Math.Min( 1f, (float)this.city.Energy / (float)this.city.LevelInfo.Tier );
		( (MonoBehaviour)energyBar ).GetChild<UILabel>( new object[]
		{
			"expBarLabel" + "beta"
		} ).text = string.Format( "expBarRegularFormat" + "agent.controlCaribbeantical", this.city.Energy, this.city.LevelInfo.Tier );
		UIWidget heroPanel = base.DialogObject.GetChild<UIWidget>( new object[]
		{
			"heroPanel" + "soldier_red2",
			"heroAvatar" + "pnl_channel_log_expand.png"
		} );
		( (MonoBehaviour)heroPanel ).GetChild<UILabel>( new object[]
		{
			"heroPanel" + "soldier_red2",
			"heroName" + "img_fog_over.png"
		} ).text = Localization.Get( "momoner.thouleagen" + "smoothen.undevforest" );
		( (MonoBehaviour)heroPanel ).GetChild<UILabel>( new object[]
		{
			"heroPanel" + "soldier_red2",
			"heroLevel" + "panel_shop_new.png"
		} ).text = TextHelper.FormatLocalized( "heroLevelFormat" + "arabicationschematicitwp.abhishekeggless"
		, new object[]
		{
			this.city.Level
		} );
		( (MonoBehaviour)heroPanel ).GetChild<Mineria.GUI.UIPrefabLoader>( new object[]
		{
			"heroPanel" + "soldier_red2"
		} ).Prefab = this.city.HeroTroopInfo.visual.PrefabForCurrentVersion;
		// The experience bar turns gray at the same level cap that stops ShowExperienceItems.
		base.DialogObject.GetChild( new object[]
		{
			"eventItemEntry" + "help_relicattribute.ckie",
			"label" + "img_premium_shop_price",
			"expBar" + "messageBoard",
			"currentLevelExp" + "panel_common_selected.nine.png",
			"bar" + "pnl_dyn_sub_menu_02.png"
		} ).Grayscale( Player.Current.MainHero.Level >= LevelTable.Current.Tiers.Length);
		this.RefreshBonuses( Player.Current.MainHero.HeroBonus );
	}
	
	/// <summary>
	/// Entries are collected from catalog threshold 2 and then threshold 1 into one dictionary.
	/// Then a hero rate entry, formatted with "P0" so that 0.15 shows as 15 percent, is inserted at
	/// the top before layout.
	/// </summary>
	private void RefreshBonuses(int[] heroBonus)
	{
		Dictionary<int, int> dictionary = new Dictionary<int, int>();
		if ( heroBonus != null )
		{
			this.AddBonuses( dictionary, heroBonus, 2 );
			this.AddBonuses( dictionary, heroBonus, 1 );
		}
		this.bonusList.SetEntries( dictionary );
		MapLabelControl entry = this.bonusList.CreateEntry();
		entry.SetSubLabelText( Localization.Get( "heroPriv" + "agent.orphicsarnialnessonst" ) );
		entry.SetLabelText( Player.Current.MainHero.LevelInfo.BonusRate.ToString( "P0" ) );
		this.bonusList.GetEntries().Insert( 0, entry );
		this.bonusList.LayoutEntries();
	}
	
	/// <summary>
	/// Skips bonus ids 23, 36 and 37, and ids past the end of values. A bonus id repeated in the
	/// catalog makes Dictionary.Add throw.
	/// </summary>
	private void AddBonuses(Dictionary<int, int> target, int[] values, int threshold)
	{
		foreach ( CityBonus bonus in BonusCatalog.Current.entries )
		{
			if ( bonus.Threshold == threshold )
			{
				switch ( bonus.BonusId )
				{
				case 23:
				case 36:
				case 37:
					continue;
				}
				if ( bonus.BonusId < values.Length )
				{
					target.Add( bonus.BonusId, values[bonus.BonusId] );
				}
			}
		}
	}
	
	/// <summary>
	/// Removes the handlers added during initialization; a new delegate with the same target and
	/// method compares equal, so removal works. The base teardown runs last.
	/// </summary>
	protected override void _DestroyDialog()
	{
		this.city.PropertyChanged -= new PropertyChangedEventHandler( this.OnCityPropertyChanged );
		this.bonusList.RemoveChangeHandler( new EntryListView.EntryHandler( this.OnEntryChanged ) );
		ResourceHelper.DestroyAndClear<EntryListView>( ref this.bonusList );
		base._DestroyDialog();
	}
	
	/// <summary>
	/// With no host given, it reuses an open FullScreenDialog or opens a new one. The city data is
	/// passed through to _InitializeDialog.
	/// </summary>
	public static PvpDialog Show(IHostingDialog host, CityData data)
	{
		if ( host == null )
		{
			host = (UIDialog.GetFirstDialogOfType( typeof( FullScreenDialog ) ) as IHostingDialog);
			if ( host == null )
			{
				host = FullScreenDialog.ShowRed();
			}
		}
		PvpDialog result = UIDialog.CreateDialog<PvpDialog>( host, "heroProfileDialogPrefab" + "Studio.Craft.Library.CCWrap", new object[]
		{
			data
		} );
		host.HostDialog( result );
		return result;
	}
	
	private void OnFirstTreeClick(GameObject sender)
	{
		TalentTreeDialog.ShowDialog( this._host, LevelTable.Current.Counts, this.city, 1 );
	}
	
	private void OnSecondTreeClick(GameObject sender)
	{
		TalentTreeDialog.ShowDialog( this._host, LevelTable.Current.Offsets, this.city, 2 );
	}
	
	/// <summary>
	/// Converts the clicked object to screen space, divides by the manual UI scale and places a 100
	/// by 100 item picker 50 units right of and 120 units below that point.
	/// </summary>
	private void OnExperienceBarClick(GameObject sender)
	{
		Vector3 screenPoint = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(sender.transform.position) / AppEnvironment.GetManualScale();
		this.ShowExperienceItems( new UnityEngine.Rect( screenPoint.x + 50f, screenPoint.y - 120f, 100f, 100f ) );
	}
	
	private static void OnEnergyBarClick(GameObject sender)
	{
	}
	
	/// <summary>
	/// Uses the item's type, not the instance, so any stack of that type may be consumed.
	/// </summary>
	private static void OnItemChosen(Item item)
	{
		Item.UseItem( Player.Current, item.Type );
	}
}

public sealed class MessageDialog3 : UIDialog
{
	private UILabel titleLabel;
	private UILabel contentLabel;
	
	public MessageDialog3()
	{
	}
	
	/// <summary>
	/// Tapping the background dismisses the dialog. With a label width of 400 and a screen height
	/// of 1400, the content sits at x = -200 and y = (1400 - 340) / 2 - 116 = 414.
	/// </summary>
	protected void _InitializeDialog(string title, string content)
	{
		this._backgroundMode = UIDialog.BackgroundMode.BlockedAndTapToDismiss;
		this._fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
		MessageDialog3.AdjustBottomAnchor( base.DialogObject );
		this.titleLabel = base.DialogObject.GetChild<UILabel>( new object[]
		{
			"btn_groupcreate",
			"label" + "img_portrait_reward_border"
		} );
		this.contentLabel = base.DialogObject.GetChild<UILabel>( new object[]
		{
			"panel_contact_do_message_list",
			"content" + "img_greytile.png"
		} );
		this.contentLabel.transform.localPosition = new Vector3( this.contentLabel.width / -2, ( AppEnvironment.GetManualScreenSize().y - 340f ) / 2f - 50f - 66f, 0f );
		this.titleLabel.text = title;
		this.contentLabel.text = content;
		base.DialogObject.GetChild( new object[]
		{
			"btn_groupcreate",
			"BtnCancel"
		} ).GetEventListener().onClick = new UIEventListener.VoidDelegate( this.OnCancelClick );
	}
	
	/// <summary>
	/// Changes only screens taller than 1360: the bottom anchor is set to height minus 1328, so
	/// 1500 gives 172, and then the anchors are re-applied.
	/// </summary>
	public static void AdjustBottomAnchor(GameObject root)
	{
		UIWidget child = root.GetChild<UIWidget>( "ui_retentionchurch_page.csb" );
		Vector2 vector = AppEnvironment.GetManualScreenSize();
		if ( vector.y > 1360f )
		{
			( (UIRect)child ).bottomAnchor.Set( 0f, vector.y - 1328f );
			WidgetLayoutHelper.ResetAnchors( ( (Component)child ).gameObject );
		}
	}
	
	/// <summary>
	/// Parents the dialog to the root UI object; the title and content reach _InitializeDialog
	/// through the argument array.
	/// </summary>
	public static MessageDialog3 Create(string title, string content)
	{
		return UIDialog.CreateDialog<MessageDialog3>( GameViewHelper.GetRootObject(), "alertDialogPrefab" + "2.5.1.Message", new object[]
		{
			title,
			content
		} );
	}
	
	private void OnCancelClick(GameObject sender)
	{
		this.CloseDialog();
	}
}

public sealed class RecordEntry
{
	[StringKey("ID")]
	public string Id;
	[StringKey("A")]
	public string Label;
	[StringKey("B")]
	public long Amount;
	[StringKey("C")]
	private string note;
	
	public RecordEntry()
	{
	}
}

public sealed class DialogPanelBase : StatisticsRecord
{
	public DialogPanelBase()
	{
	}
}

public sealed class ResourceRequest2 : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
	/// <summary>
	/// Binds the request and response types to the number and string given to the base constructor.
	/// </summary>
	public ResourceRequest2() : base(119, "cm_mshop_2_18")
	{
	}
}
