using Mineria.Data;
using System;

/// <summary>
/// A continent's details from the server: war state and times, throne, kingdom naming and the
/// switches of the map's special rules.
/// </summary>
public sealed class ask
{
	public string jor;

	public DateTime jos;

	/// <summary>
	/// War state: -1 not ready, 0 none, 1 fortress open, 2 at war.
	/// </summary>
	public int jot;

	public string jow;

	public int jpa;

	public int jpb;

	public DateTime jpc;

	public DateTime jpd;

	/// <summary>
	/// The id of the continent this one is linked to for war.
	/// </summary>
	public string jpf;

	public DateTime jpi;

	public int jpj;

	public int jpk;

	public DateTime jpl;

	/// <summary>
	/// The throne's position.
	/// </summary>
	public Point jpm;

	/// <summary>
	/// The lord holding the throne.
	/// </summary>
	public SH.Model.LordInfo jpn;

	public string[] jpo;

	public Point Location
	{
		get
		{
			return jpm;
		}
	}

	public bool CrossKingdomWarStartCountdown;

	public bool CrossKingdomWarEndCountdown;

	public bool OverrideGlobalBarrackBoost;

	public bool EnableBarrackBoost;

	public bool HideCities;

	public bool HideTempleOnMiniMap;

	public bool IsKingdomHidden;

	public bool IsKingdomSemiTransparent;

	public bool IsGuildHomelandBorderDown;

	public bool IsElementResourceMode;

	public bool NoCollisionOnResource;

	public bool NoShieldNearTemple;

	public bool TeleportCooldownAfterAttack;

	public bool ShowCoAInstead;

	public bool PopMessageOnTap;

	public bool CheckFactionWarTechnology;

	public string MessageKey;

	public string NameKey;

	public string SourceMap;

	public string ContinentId;

	public string ContinentID;

	public string ArenaID;

	public string ArenaContinentId;

	public string ArenaSignupContinentKey;

	public string FactionSwitchGift;

	public int ArenaSeason;

	public int ArenaFactionId;

	public long ArenaEndTime;

	public int HomelandFlags;

	public int TempleObjectIndex;

	public int WarRoadKingdomCountryType;

	public int ModeIndex;

	public int FactionWarState;

	public int EventType;

	public Point GatePosition;

	public DateTime CreatedAt;

	public DateTime OccupiedSince;

	public DateTime KingdomEndTime;

	public DateTime EndTimeOwnerProtection;

	public DateTime TotemCreatedTime;

	/// <summary>
	/// One bit for each faction (region) the continent has.
	/// </summary>
	public int FactionMask;

	/// <summary>
	/// One bit for each faction whose switch is open until SwitchTime.
	/// </summary>
	public int SwitchMask;

	public DateTime SwitchTime;

	/// <summary>
	/// One bit for each faction whose switch opens at SwitchStartTime.
	/// </summary>
	public int SwitchStartMask;

	public DateTime SwitchStartTime;

	/// <summary>
	/// One bit for each faction in the war period: preparation until jpi, war until jpl.
	/// </summary>
	public int WarFactionMask;

	/// <summary>
	/// One bit for each faction in the arena: signup until ArenaSignupEndTime, then active until
	/// ArenaActiveEndTime.
	/// </summary>
	public int ArenaFactionMask;

	public DateTime ArenaSignupEndTime;

	public DateTime ArenaActiveEndTime;

	/// <summary>
	/// The owner (jpn) is protected until EndTimeOwnerProtection, then vulnerable until this.
	/// </summary>
	public DateTime EndTimeOwnerVulnerable;

	static bool HasBit(int mask, int faction)
	{
		return faction >= 0 && (mask & (1 << faction)) != 0;
	}

	static double SecondsUntil(DateTime time)
	{
		return Math.Max(0.0, (time - ServerClock.GetServerNow()).TotalSeconds);
	}

	public bool IsFaction(int faction)
	{
		return HasBit(FactionMask, faction);
	}

	public bool IsSwitchMask(int faction)
	{
		return HasBit(SwitchMask, faction) && ServerClock.GetServerNow() < SwitchTime;
	}

	public double GetSwitchTime(int faction)
	{
		return SecondsUntil(SwitchTime);
	}

	public bool IsSwitchStartMask(int faction)
	{
		return HasBit(SwitchStartMask, faction) && ServerClock.GetServerNow() < SwitchStartTime;
	}

	public double GetSwitchStartTime(int faction)
	{
		return SecondsUntil(SwitchStartTime);
	}

	public bool AllowsFactionSwitch(int faction)
	{
		return IsSwitchMask(faction);
	}

	/// <summary>
	/// A region of the kingdom can be chosen when the kingdom has that faction.
	/// </summary>
	public bool nzz(int region)
	{
		return IsFaction(region);
	}

	public bool IsPeriod(int faction)
	{
		return HasBit(WarFactionMask, faction) && ServerClock.GetServerNow() < jpl;
	}

	public bool IsInPreparation(int faction)
	{
		return IsPeriod(faction) && ServerClock.GetServerNow() < jpi;
	}

	public double InPreparationTimeLeft(int faction)
	{
		return SecondsUntil(jpi);
	}

	public bool IsInWar(int faction)
	{
		return IsPeriod(faction) && jpi <= ServerClock.GetServerNow();
	}

	public double InWarTimeLeft(int faction)
	{
		return SecondsUntil(jpl);
	}

	public bool IsValidArenaFaction(int faction)
	{
		return HasBit(ArenaFactionMask, faction) && ServerClock.GetServerNow() < ArenaActiveEndTime;
	}

	public bool IsSignedUp(int faction)
	{
		return IsValidArenaFaction(faction) && ServerClock.GetServerNow() < ArenaSignupEndTime;
	}

	public double GetSignupTime(int faction)
	{
		return SecondsUntil(ArenaSignupEndTime);
	}

	public bool IsActive(int faction)
	{
		return IsValidArenaFaction(faction) && ArenaSignupEndTime <= ServerClock.GetServerNow();
	}

	public double GetRemainingTime(int faction)
	{
		return SecondsUntil(ArenaActiveEndTime);
	}

	public bool IsOwnerAFriendlyGuild(int faction)
	{
		return jpn != null && jpn.Faction == faction && ServerClock.GetServerNow() < EndTimeOwnerVulnerable;
	}

	public bool IsOwnerAFriendlyGuildUnderProtection(int faction)
	{
		return IsOwnerAFriendlyGuild(faction) && ServerClock.GetServerNow() < EndTimeOwnerProtection;
	}

	public bool IsOwnerAFriendlyGuildVulnerable(int faction)
	{
		return IsOwnerAFriendlyGuild(faction) && EndTimeOwnerProtection <= ServerClock.GetServerNow();
	}

	public double GetProtectionSecondsLeft(int faction)
	{
		return SecondsUntil(EndTimeOwnerProtection);
	}

	public double GetVulnerableSecondsLeft(int faction)
	{
		return SecondsUntil(EndTimeOwnerVulnerable);
	}
}
