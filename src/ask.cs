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
	/// One bit for each faction that may switch.
	/// </summary>
	public int FactionSwitchMask;

	public bool AllowsFactionSwitch(int faction)
	{
		return (FactionSwitchMask & (1 << faction)) != 0;
	}

	/// <summary>
	/// A region of the kingdom is open to move into when its faction may be switched to.
	/// </summary>
	public bool nzz(int region)
	{
		return AllowsFactionSwitch(region);
	}
}
