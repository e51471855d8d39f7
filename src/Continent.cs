/*
 * Models one map continent received from the server under short string keys, and turns its layout
 * into geometry and game-state answers. Size values come from Layout when it is present, otherwise
 * from WorldMap.Current. They feed a section grid in which the homeland corners, a central temple
 * and four corner citadels are rectangles in section units. These are scaled by SectionWidth and
 * SectionHeight into map units and shifted by GridX and GridY times the world map size into world
 * coordinates. War, arena and maintenance states compare Details timestamps with ServerClock.
 * MapGrid is fetched lazily by RunWhenLoaded, and callbacks wait in a queue, guarded by a lock on
 * the instance, until OnMapLoaded fills it.
 */
using Mineria.Data;
using Mineria.Network;
using System;
using System.Collections.Generic;
using UnityEngine;
using SH.Model;

public sealed class Continent
{
	[StringKey("A")]
	public string Id;

	[StringKey("B")]
	public string[] Aliases;

	[StringKey("C")]
	public string Label;

	[StringKey("D")]
	public int KingdomId;

	[StringKey("F")]
	public int Rank;

	[StringKey("G")]
	public bool IsEnabled;

	[StringKey("I")]
	public int GridX;

	[StringKey("J")]
	public int GridY;

	[StringKey("M")]
	public int Layer;

	[StringKey("O")]
	public MapCellInfo CurrentSection;

	[StringKey("R")]
	public ContinentDetails Details;

	[StringKey("S")]
	public int Kind;

	[StringKey("T")]
	public Rectangle SectionArea;

	[StringKey("W")]
	public LabelledFieldsRecord Layout;

	[StringKey("X")]
	public float OffsetX;

	[StringKey("Y")]
	public float OffsetY;

	[StringKey("Z")]
	public string Note;

	[Singleton]
	public ContinentMap2 MapGrid;

	[Singleton]
	private TimestampBasedCache<Army> marchingArmies = new TimestampBasedCache<Army>(true);

	private bool notificationSubscribed;

	/// <summary>
	/// Callbacks waiting for MapGrid; read and written only while holding lock(this), in
	/// RunWhenLoaded and OnMapLoaded.
	/// </summary>
	private List<Action> pendingMapCallbacks = new List<Action>();

	/// <summary>
	/// The three cached rectangles are built once, on first read, and are not rebuilt if Layout,
	/// GridX or GridY change later.
	/// </summary>
	[Singleton]
	private Rectangle boundingBox;

	[Singleton]
	private Rectangle sectionBoundingBox;

	[Singleton]
	private Rectangle[] templeBoundingBoxes;

	[Singleton]
	public float DisplayX
	{
		get
		{
			return GridX + OffsetX;
		}
	}

	[Singleton]
	public float DisplayY
	{
		get
		{
			return GridY + OffsetY;
		}
	}

	[Singleton]
	public bool IsWorldMap
	{
		get
		{
			return Id == StringTable.igx(-474685322);
		}
	}

	[Singleton]
	public bool IsTutorial
	{
		get
		{
			return Id == StringTable.igx(-474625213);
		}
	}

	[Singleton]
	public bool IsSystem
	{
		get
		{
			return IsWorldMap || IsTutorial || Kind == -1;
		}
	}

	[Singleton]
	public bool IsKingdom
	{
		get
		{
			return Kind == 0;
		}
	}

	[Singleton]
	public bool IsArena
	{
		get
		{
			return Kind == 1;
		}
	}

	[Singleton]
	public bool IsRealm
	{
		get
		{
			return Kind == 2;
		}
	}

	/// <summary>
	/// Returns null when no world map exists. With no player, or a player still on the tutorial
	/// continent, the world map default is used; otherwise the main city's continent wins over the
	/// player's own continent.
	/// </summary>
	public static Continent Current
	{
		get
		{
			Continent result = null;
			if (WorldMap.Current != null)
			{
				if (Player.Current != null && !Player.Current.Continent.IsTutorial)
				{
					if (Player.Current.MainCity != null)
					{
						result = Player.Current.MainCity.Continent;
					}
					else
					{
						result = Player.Current.Continent;
					}
				}
				else
				{
					result = WorldMap.Current.Default;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Returns the text before the first '-', e.g. "ab-12" gives "ab"; an id without '-' makes
	/// IndexOf return -1 and Substring throw ArgumentOutOfRangeException.
	/// </summary>
	public static string GetIdPrefix(string id)
	{
		return id.Substring(0, id.IndexOf('-'));
	}

	/// <summary>
	/// The seven layout sizes below share one rule: each one is a Layout value when Layout is set,
	/// otherwise a WorldMap.Current setting, so WorldMap.Current must exist when Layout is null.
	/// </summary>
	[Singleton]
	public int ContinentWidth
	{
		get
		{
			int result;
			if (Layout != null)
			{
				result = Layout.FirstValue;
			}
			else
			{
				result = WorldMap.Current.mapWidth;
			}
			return result;
		}
	}

	[Singleton]
	public int ContinentHeight
	{
		get
		{
			int result;
			if (Layout != null)
			{
				result = Layout.SecondValue;
			}
			else
			{
				result = WorldMap.Current.mapHeight;
			}
			return result;
		}
	}

	[Singleton]
	public int SectionWidth
	{
		get
		{
			int result;
			if (Layout != null)
			{
				result = Layout.ThirdValue;
			}
			else
			{
				result = WorldMap.Current.sectionColumns;
			}
			return result;
		}
	}

	[Singleton]
	public int SectionHeight
	{
		get
		{
			int result;
			if (Layout != null)
			{
				result = Layout.FourthValue;
			}
			else
			{
				result = WorldMap.Current.sectionRows;
			}
			return result;
		}
	}

	[Singleton]
	public int HomelandSize
	{
		get
		{
			int result;
			if (Layout != null)
			{
				result = Layout.FifthValue;
			}
			else
			{
				result = WorldMap.Current.columnCount;
			}
			return result;
		}
	}

	[Singleton]
	public int TempleSectionSize
	{
		get
		{
			int result;
			if (Layout != null)
			{
				result = Layout.NValue;
			}
			else
			{
				result = WorldMap.Current.columnSpacing;
			}
			return result;
		}
	}

	[Singleton]
	public int CitadelSectionSize
	{
		get
		{
			int result;
			if (Layout != null)
			{
				result = Layout.OValue;
			}
			else
			{
				result = WorldMap.Current.rowSpacing;
			}
			return result;
		}
	}

	/// <summary>
	/// A size of zero or less means the continent has no temple; CitadelExists applies the same
	/// rule to citadels.
	/// </summary>
	[Singleton]
	public bool TempleExists
	{
		get
		{
			return TempleSectionSize > 0;
		}
	}

	[Singleton]
	public bool CitadelExists
	{
		get
		{
			return CitadelSectionSize > 0;
		}
	}

	/// <summary>
	/// Width in sections, using integer division, e.g. 1200 / 12 = 100; SectionWidth must not be
	/// zero.
	/// </summary>
	[Singleton]
	public int ContinentSectionWidth
	{
		get
		{
			return ContinentWidth / SectionWidth;
		}
	}

	[Singleton]
	public int ContinentSectionHeight
	{
		get
		{
			return ContinentHeight / SectionHeight;
		}
	}

	/// <summary>
	/// Falls back to this continent when Details names no other continent id in jpf.
	/// </summary>
	[Singleton]
	public Continent GuildWarContinent
	{
		get
		{
			Continent result = this;
			if (Details != null && !string.IsNullOrEmpty(Details.jpf))
			{
				result = WorldMap.Current.FindContinent(Details.jpf);
			}
			return result;
		}
	}

	/// <summary>
	/// Level 4 is used only when Details is missing.
	/// </summary>
	[Singleton]
	public int TempleLevel
	{
		get
		{
			int result = 4;
			if (Details != null)
			{
				result = Details.jpa;
			}
			return result;
		}
	}

	[Singleton]
	public bool IsCurrentlyOpenForWar
	{
		get
		{
			// Uses Player.Current.MainCity.Continent as well, so it needs a current player with a
			// main city.
			return Id == Player.Current.Continent.Id || Id == Player.Current.MainCity.Continent.Id || IsInRealmWarWith(Player.Current.Continent) || HasWarAlly(Player.Current.Id) || EventStatCache.Instance.HasInvasionBetween(Player.Current.Continent.Id, Id);
		}
	}

	/// <summary>
	/// Symmetric check: the branch runs on whichever side is a realm whose Details.jot is 2. The
	/// other side's jpf must name that realm's Id, and the server time must lie within [jpi, jpl],
	/// with both ends included. The swapped call always lands in the first branch, so it recurses
	/// only once.
	/// </summary>
	public bool IsInRealmWarWith(Continent other)
	{
		bool result = false;
		if (IsRealm && Details != null && Details.jot == 2)
		{
			if (other != null && other.Details != null && other.Details.jpf == Id)
			{
				result = (Details.jpi <= ServerClock.GetServerNow() && ServerClock.GetServerNow() <= Details.jpl);
			}
		}
		else if (other.IsRealm && other.Details != null && other.Details.jot == 2)
		{
			result = other.IsInRealmWarWith(this);
		}
		return result;
	}

	/// <summary>
	/// Linear search of Details.jpo; non-realm continents never report an ally.
	/// </summary>
	public bool HasWarAlly(string playerId)
	{
		bool result = false;
		if (IsRealm && Details != null && Details.jpo != null)
		{
			for (int i = 0; i < Details.jpo.Length; i++)
			{
				if (Details.jpo[i] == playerId)
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}

	[Singleton]
	public bool IsKvKOpponent
	{
		get
		{
			return Id != Player.Current.Continent.Id && EventStatCache.Instance.HasLinkBetween(Player.Current.Continent.Id, Id);
		}
	}

	[Singleton]
	public bool IsKvKTeamMember
	{
		get
		{
			return Id != Player.Current.Continent.Id && EventStatCache.Instance.HasRouteBetween(Player.Current.Continent.Id, Id);
		}
	}

	[Singleton]
	public bool IsTempleOpenForKvK
	{
		get
		{
			return Id != Player.Current.Continent.Id && EventStatCache.Instance.HasTempleBetween(Player.Current.Continent.Id, Id);
		}
	}

	[Singleton]
	public bool IsFortressOpenForKvK
	{
		get
		{
			return Id != Player.Current.Continent.Id && EventStatCache.Instance.HasFortressBetween(Player.Current.Continent.Id, Id);
		}
	}

	[Singleton]
	public bool IsUnderKvKInvasion
	{
		get
		{
			return EventStatCache.Instance.HasInvasionFor(Id);
		}
	}

	/// <summary>
	/// Open from Details.jpi for one week length, with the start included and the end excluded;
	/// Details must not be null.
	/// </summary>
	[Singleton]
	public bool IsArenaFactionSelectionOpen
	{
		get
		{
			DateTime dateTime = ServerClock.GetServerNow();
			return dateTime >= Details.jpi && (dateTime - Details.jpi).TotalSeconds < (double)GameSettings2.Current.WeekLengthSeconds;
		}
	}

	/// <summary>
	/// Seconds left in the selection window, e.g. a week of 604800 s with 100000 s elapsed gives
	/// 504800; zero when it is closed.
	/// </summary>
	[Singleton]
	public float ArenaFactionSelectionTime
	{
		get
		{
			float result = 0f;
			if (IsArenaFactionSelectionOpen)
			{
				result = (float)((double)GameSettings2.Current.WeekLengthSeconds - (ServerClock.GetServerNow() - Details.jpi).TotalSeconds);
			}
			return result;
		}
	}

	[Singleton]
	public bool IsReady
	{
		get
		{
			return Details != null && Details.jot != -1;
		}
	}

	[Singleton]
	public bool IsWarzoneFortressOpen
	{
		get
		{
			return Details != null && (Details.jot == 1 || Details.jot == 2);
		}
	}

	[Singleton]
	public bool IsUnderGuildWar
	{
		get
		{
			return Details != null && Details.jot == 2;
		}
	}

	[Singleton]
	public bool IsHostingCrossKingdomGuildWar
	{
		get
		{
			return IsRealm && Details != null && Details.jot == 2 && Details.jpl > ServerClock.GetServerNow();
		}
	}

	[Singleton]
	public bool CrossKingdomWarStartCountdown
	{
		get
		{
			return IsRealm && Details != null && Details.CrossKingdomWarStartCountdown && Details.jpi > ServerClock.GetServerNow();
		}
	}

	[Singleton]
	public bool CrossKingdomWarEndCountdown
	{
		get
		{
			return IsRealm && Details != null && Details.CrossKingdomWarEndCountdown && Details.jpl > ServerClock.GetServerNow();
		}
	}

	/// <summary>
	/// The global setting is the default, and a continent whose Details set
	/// OverrideGlobalBarrackBoost replaces it with its own flag.
	/// </summary>
	[Singleton]
	public bool EnableBarrackBoost
	{
		get
		{
			bool flag = !GameSettings2.Current.DisableBarrackBoost;
			if (Details != null && Details.OverrideGlobalBarrackBoost)
			{
				flag = Details.EnableBarrackBoost;
			}
			return flag;
		}
	}

	/// <summary>
	/// Only a kingdom linked through Details.jpf to another continent can be under this war. While
	/// that continent's jot is 0 or 1, the player must be signed up with ArenaSignupTime at or
	/// below zero, and jpj must not be -1. When jot is 2, the player's main city must sit on that
	/// continent and the time must still be before its jpl. Any other jot value yields false.
	/// </summary>
	[Singleton]
	public bool IsUnderCrossKingdomWar
	{
		get
		{
			bool result = false;
			if (IsKingdom && Details != null && !string.IsNullOrEmpty(Details.jpf))
			{
				Continent warContinent = WorldMap.Current.FindContinent(Details.jpf);
				if (warContinent != null)
				{
					switch (warContinent.Details.jot)
					{
					case 0:
					case 1:
						if (Details.jpj != -1 && Player.Current.IsArenaSignedUp)
						{
							result = (Player.Current.ArenaSignupTime <= 0f);
						}
						break;
					case 2:
						if (Player.Current.MainCity.Continent.Id == Details.jpf)
						{
							result = (ServerClock.GetServerNow() < warContinent.Details.jpl);
						}
						break;
					}
				}
			}
			return result;
		}
	}

	[Singleton]
	public bool IsCityHidden
	{
		get
		{
			return Details != null && Details.HideCities;
		}
	}

	[Singleton]
	public bool IsNamed
	{
		get
		{
			return Details != null && !string.IsNullOrEmpty(Details.jow);
		}
	}

	[Singleton]
	public string KingdomNameWithID
	{
		get
		{
			return string.Format(StringTable.igx(-474685359), Name, KingdomId);
		}
	}

	[Singleton]
	public string KingdomName
	{
		get
		{
			string result;
			if (IsNamed)
			{
				result = Localization.Get(Details.jow);
			}
			else
			{
				result = TextHelper.FormatLocalized(StringTable.igx(-474685402), new object[]
				{
					KingdomId
				});
			}
			return result;
		}
	}

	/// <summary>
	/// Order of choice: the name in Details.jow, then the name of map object 16 picked by
	/// Details.jpb, then a localized default.
	/// </summary>
	[Singleton]
	public string Name
	{
		get
		{
			string result = Localization.Get(StringTable.igx(-474685428));
			if (IsNamed)
			{
				result = Localization.Get(Details.jow);
			}
			else if (Details != null)
			{
				MapObject mapObject = MapObject.FindByIndex(16, Details.jpb);
				if (mapObject != null)
				{
					result = mapObject.Name;
				}
			}
			return result;
		}
	}

	[Singleton]
	public bool ShowFactionBorder
	{
		get
		{
			return Details != null && Details.jot != 2;
		}
	}

	[Singleton]
	public TimestampBasedCache<Army> MarchingArmies
	{
		get
		{
			return marchingArmies;
		}
	}

	/// <summary>
	/// Active once igl has passed, and it stays active while ign is set or until igm.
	/// </summary>
	[Singleton]
	public bool IsUnderMaintenance
	{
		get
		{
			bool result = false;
			MaintenanceInfo maintenance = CatalogData.FindEntry(Id);
			if (maintenance != null)
			{
				result = (maintenance.igl < ServerClock.GetServerNow() && (maintenance.ign || ServerClock.GetServerNow() < maintenance.igm));
			}
			return result;
		}
	}

	/// <summary>
	/// True only in the 60 minutes before igl, e.g. 30 minutes ahead gives true and 90 minutes
	/// ahead gives false.
	/// </summary>
	[Singleton]
	public bool IsNearMaintenance
	{
		get
		{
			bool result = false;
			MaintenanceInfo maintenance = CatalogData.FindEntry(Id);
			if (maintenance != null)
			{
				result = (ServerClock.GetServerNow() < maintenance.igl && (maintenance.igl - ServerClock.GetServerNow()).TotalMinutes < 60.0);
			}
			return result;
		}
	}

	public bool NotificationSubscribed
	{
		get
		{
			return notificationSubscribed;
		}
	}

	/// <summary>
	/// Subscribe and Unsubscribe call SetSubscription only when the flag would change, so repeated
	/// calls send no requests.
	/// </summary>
	public void Subscribe()
	{
		if (!notificationSubscribed)
		{
			SetSubscription(true);
		}
	}

	public void Unsubscribe()
	{
		if (notificationSubscribed)
		{
			SetSubscription(false);
		}
	}

	/// <summary>
	/// System continents are ignored. The cached marching armies are cleared and the report lists
	/// are refreshed before both requests go out, and each request carries this Id and the new
	/// state.
	/// </summary>
	public void SetSubscription(bool subscribed)
	{
		if (!IsSystem)
		{
			notificationSubscribed = subscribed;
			MarchingArmies.Clear();
			Player.Current.Report.RefreshArmyLists();
			new ReportRequest().WithRequest(new SettingsRequest
			{
				Value = Id,
				Enabled = subscribed
			});
			new MapUpdateRequest().WithRequest(new SettingsRequest
			{
				Value = Id,
				Enabled = subscribed
			});
		}
	}

	/// <summary>
	/// Does nothing until MapGrid is loaded; afterwards CurrentSection is re-read at the middle of
	/// the continent, in case the replaced section is that one.
	/// </summary>
	public void UpdateGridSection(MapCellInfo section)
	{
		if (MapGrid != null)
		{
			MapGrid.ReplaceSection(section);
			CurrentSection = MapGrid.GetSectionAt(ContinentWidth / 2, ContinentHeight / 2);
		}
	}

	public bool IsSameContinent(Continent other)
	{
		return Id == other.Id;
	}

	/// <summary>
	/// Double-checked lazy build under lock(this). The origin uses the world map cell size, e.g.
	/// GridX 3 with mapWidth 1200 gives X 3600, while the size uses ContinentWidth and
	/// ContinentHeight.
	/// </summary>
	[Singleton]
	public Rectangle BoundingBox
	{
		get
		{
			if (boundingBox == null)
			{
				lock (this)
				{
					if (boundingBox == null)
					{
						boundingBox = new Rectangle
						{
							X = (long)(GridX * WorldMap.Current.mapWidth),
							Y = (long)(GridY * WorldMap.Current.mapHeight),
							Width = ContinentWidth,
							Height = ContinentHeight
						};
					}
				}
			}
			return boundingBox;
		}
	}

	/// <summary>
	/// SectionArea is in section units, so it is scaled to map units and then moved by the
	/// BoundingBox origin. Reading BoundingBox inside this lock is fine because Monitor locks are
	/// reentrant.
	/// </summary>
	[Singleton]
	public Rectangle SectionBoundingBox
	{
		get
		{
			if (sectionBoundingBox == null)
			{
				lock (this)
				{
					if (sectionBoundingBox == null)
					{
						if (SectionArea != null)
						{
							sectionBoundingBox = new Rectangle(SectionArea).Scale(SectionWidth, SectionHeight);
							sectionBoundingBox.X += BoundingBox.X;
							sectionBoundingBox.Y += BoundingBox.Y;
						}
						else
						{
							sectionBoundingBox = new Rectangle(BoundingBox);
						}
					}
				}
			}
			return sectionBoundingBox;
		}
	}

	/// <summary>
	/// The index order is fixed: 0 temple, 1 top-left, 2 bottom-right, 3 top-right, 4 bottom-left
	/// citadel, which is also the order GetAreaAt tests.
	/// </summary>
	[Singleton]
	public Rectangle[] TempleBoundingBoxes
	{
		get
		{
			if (templeBoundingBoxes == null)
			{
				lock (this)
				{
					if (templeBoundingBoxes == null)
					{
						templeBoundingBoxes = new Rectangle[5];
						templeBoundingBoxes[0] = ToWorldRect(GetTempleRect().Scale(SectionWidth, SectionHeight));
						templeBoundingBoxes[1] = ToWorldRect(GetCitadelTopLeftRect().Scale(SectionWidth, SectionHeight));
						templeBoundingBoxes[2] = ToWorldRect(GetCitadelBottomRightRect().Scale(SectionWidth, SectionHeight));
						templeBoundingBoxes[3] = ToWorldRect(GetCitadelTopRightRect().Scale(SectionWidth, SectionHeight));
						templeBoundingBoxes[4] = ToWorldRect(GetCitadelBottomLeftRect().Scale(SectionWidth, SectionHeight));
					}
				}
			}
			return templeBoundingBoxes;
		}
	}

	[Singleton]
	public Point MapOffset
	{
		get
		{
			return new Point
			{
				X = (long)(GridX * WorldMap.Current.mapWidth),
				Y = (long)(GridY * WorldMap.Current.mapHeight)
			};
		}
	}

	/// <summary>
	/// Float positions are truncated to ints; the result is false unless this is an arena and
	/// MapGrid is loaded.
	/// </summary>
	public bool IsArenaOpenAt(Vector2 position)
	{
		bool result = false;
		if (IsArena && MapGrid != null)
		{
			MapCellInfo section = MapGrid.GetSectionAt((int)position.x, (int)position.y);
			result = (section != null && section.IsArenaOpen);
		}
		return result;
	}

	/// <summary>
	/// A continent that is not ready is still available when it is asked about itself.
	/// </summary>
	public bool IsAvailableTo(string continentId)
	{
		return IsReady || !(continentId != Id);
	}

	public Rectangle ToWorldRect(Rectangle rect)
	{
		return new Rectangle
		{
			X = rect.X + (long)(GridX * WorldMap.Current.mapWidth),
			Y = rect.Y + (long)(GridY * WorldMap.Current.mapHeight),
			Width = rect.Width,
			Height = rect.Height
		};
	}

	public Vector2 ToWorldPosition(Vector2 position)
	{
		return new Vector2(position.x + (float)(GridX * WorldMap.Current.mapWidth), position.y + (float)(GridY * WorldMap.Current.mapHeight));
	}

	/// <summary>
	/// The GridX and GridY offsets are not used here, because ToWorldPosition shifts by whole
	/// multiples of the map size, e.g. 3700 % 1200 gives 100.
	/// </summary>
	public Vector2 ToLocalPosition(Vector2 position)
	{
		return new Vector2(position.x % (float)WorldMap.Current.mapWidth, position.y % (float)WorldMap.Current.mapHeight);
	}

	/// <summary>
	/// Builds a bit set: 1 in the faction's own homeland, 2 border blocked, 4 outside faction
	/// borders, 8 inside the faction border, 16 inside the cell rectangle, 32 owned by another
	/// faction, 64 homeland tile. With no MapGrid, a tile gets bit 1 if it is in the homeland and
	/// bit 2 otherwise.
	/// </summary>
	public int GetCellFlags(int x, int y, Player player)
	{
		int flags = 0;
		int faction = -1;
		if (player != null)
		{
			faction = player.Faction;
			// On the player's own continent, the origin faction counts instead of the current
			// faction.
			if (Id == player.Continent.Id)
			{
				faction = player.OriginFaction;
			}
		}
		string continentId = Id;
		if (player != null)
		{
			continentId = player.Continent.Id;
			Continent playerContinent = WorldMap.Current.FindContinent(continentId);
			// When the player's continent points at this one through jpf, border checks run as if
			// the player belonged to this continent, which also enables bits 8 and 1.
			if (playerContinent != null && playerContinent.Details != null && Id == playerContinent.Details.jpf)
			{
				continentId = Id;
			}
		}
		if (MapGrid != null)
		{
			if (MapGrid.IsOutsideFactionBorders(x, y))
			{
				flags |= 4;
			}
			if (MapGrid.IsBorderBlocked(x, y, faction, continentId))
			{
				flags |= 2;
			}
			if (MapGrid.IsOwnedByOtherFaction(x, y, faction, continentId))
			{
				flags |= 32;
			}
			if (MapGrid.IsHomelandTile(x, y))
			{
				flags |= 64;
			}
			if (Id == continentId)
			{
				if (MapGrid.IsInFactionBorder(x, y, faction))
				{
					flags |= 8;
				}
				if (IsInHomelandZone(x, y, faction))
				{
					flags |= 1;
				}
			}
		}
		else if (IsInHomelandZone(x, y, faction))
		{
			flags |= 1;
		}
		else
		{
			flags |= 2;
		}
		if (IsInsideCellRect(x, y))
		{
			flags |= 16;
		}
		return flags;
	}

	public string GetSectionId(int index)
	{
		return string.Format(StringTable.igx(-474685423), Id, index);
	}

	/// <summary>
	/// Kind -1 makes it a system continent. It has no MapGrid, so RunWhenLoaded would request one.
	/// </summary>
	public static Continent CreateWorldMap()
	{
		Continent worldMap = new Continent();
		worldMap.Id = StringTable.igx(-474685322);
		worldMap.GridX = 70;
		worldMap.GridY = 70;
		worldMap.Kind = -1;
		worldMap.CurrentSection = MapCellInfo.CreateMapCell(worldMap.Id, 0, 0);
		worldMap.Details = new ContinentDetails();
		worldMap.Details.jor = worldMap.Id;
		worldMap.Details.jos = DateTime.UtcNow;
		worldMap.Details.jow = StringTable.igx(-474649585);
		worldMap.Details.jot = 0;
		return worldMap;
	}

	public static Continent CreateTutorialContinent()
	{
		Continent tutorialContinent = new Continent();
		tutorialContinent.Id = StringTable.igx(-474625213);
		tutorialContinent.GridX = 70;
		tutorialContinent.GridY = 68;
		tutorialContinent.Kind = -1;
		tutorialContinent.CurrentSection = MapCellInfo.CreateMapCell(tutorialContinent.Id, 0, 0);
		tutorialContinent.Details = new ContinentDetails();
		tutorialContinent.Details.jor = tutorialContinent.Id;
		tutorialContinent.Details.jos = DateTime.UtcNow;
		tutorialContinent.Details.jow = StringTable.igx(-474685193);
		tutorialContinent.Details.jot = 0;
		// The tutorial grid is built locally and never loaded from the server. Layout is null
		// here, so every size comes from WorldMap.Current.
		tutorialContinent.MapGrid = new ContinentMap2();
		tutorialContinent.MapGrid.continentKey = tutorialContinent.Id;
		// Border order top-left, top-right, bottom-right, bottom-left matches zone indices 0 to 3
		// of GetZoneIndex and IsInHomelandZone.
		tutorialContinent.MapGrid.FactionBorders = new Rectangle[4];
		tutorialContinent.MapGrid.FactionBorders[0] = tutorialContinent.GetTopLeftCorner().Scale(tutorialContinent.SectionWidth, tutorialContinent.SectionHeight);
		tutorialContinent.MapGrid.FactionBorders[1] = tutorialContinent.GetTopRightCorner().Scale(tutorialContinent.SectionWidth, tutorialContinent.SectionHeight);
		tutorialContinent.MapGrid.FactionBorders[2] = tutorialContinent.GetBottomRightCorner().Scale(tutorialContinent.SectionWidth, tutorialContinent.SectionHeight);
		tutorialContinent.MapGrid.FactionBorders[3] = tutorialContinent.GetBottomLeftCorner().Scale(tutorialContinent.SectionWidth, tutorialContinent.SectionHeight);
		tutorialContinent.MapGrid.sections = new MapCellInfo[tutorialContinent.ContinentSectionWidth][];
		for (int i = 0; i < tutorialContinent.ContinentSectionWidth; i++)
		{
			tutorialContinent.MapGrid.sections[i] = new MapCellInfo[tutorialContinent.ContinentSectionHeight];
			for (int j = 0; j < tutorialContinent.ContinentSectionHeight; j++)
			{
				// The sections array is indexed [x][y]. Owner and contesting faction are both the
				// zone index, which is -1 for sections outside the homeland corners.
				tutorialContinent.MapGrid.sections[i][j] = new MapCellInfo
				{
					continentId = string.Format(StringTable.igx(-474675818), tutorialContinent.Id, i, j),
					sectionX = i,
					sectionY = j,
					ownerFaction = tutorialContinent.GetZoneIndex(i, j),
					contestingFaction = tutorialContinent.GetZoneIndex(i, j)
				};
			}
		}
		return tutorialContinent;
	}

	/// <summary>
	/// The corners are HomelandSize-square areas in section units, e.g. 100 sections wide with size
	/// 20 puts the right corners at X 80.
	/// </summary>
	public Rectangle GetTopLeftCorner()
	{
		return new Rectangle(0L, 0L, (long)HomelandSize, (long)HomelandSize);
	}

	public Rectangle GetBottomRightCorner()
	{
		return new Rectangle((long)(ContinentSectionWidth - HomelandSize), (long)(ContinentSectionHeight - HomelandSize), (long)HomelandSize, (long)HomelandSize);
	}

	public Rectangle GetTopRightCorner()
	{
		return new Rectangle((long)(ContinentSectionWidth - HomelandSize), 0L, (long)HomelandSize, (long)HomelandSize);
	}

	public Rectangle GetBottomLeftCorner()
	{
		return new Rectangle(0L, (long)(ContinentSectionHeight - HomelandSize), (long)HomelandSize, (long)HomelandSize);
	}

	public Rectangle GetTopLeftCornerWithBorder()
	{
		Rectangle result = GetTopLeftCorner();
		result.Width += 1L;
		result.Height += 1L;
		return result;
	}

	/// <summary>
	/// The border variants grow one section toward the interior; for the bottom-right one X and Y
	/// move back by one, so its outer edges stay where they were.
	/// </summary>
	public Rectangle GetBottomRightCornerWithBorder()
	{
		Rectangle result = GetBottomRightCorner();
		result.X -= 1L;
		result.Y -= 1L;
		result.Width += 1L;
		result.Height += 1L;
		return result;
	}

	public Rectangle GetTopRightCornerWithBorder()
	{
		Rectangle result = GetTopRightCorner();
		result.X -= 1L;
		result.Width += 1L;
		result.Height += 1L;
		return result;
	}

	public Rectangle GetBottomLeftCornerWithBorder()
	{
		Rectangle result = GetBottomLeftCorner();
		result.Y -= 1L;
		result.Width += 1L;
		result.Height += 1L;
		return result;
	}

	/// <summary>
	/// Centred by integer division, e.g. 10 sections wide with size 2 gives X 4, and 11 wide also
	/// gives X 4.
	/// </summary>
	public Rectangle GetTempleRect()
	{
		return new Rectangle((long)((ContinentSectionWidth - TempleSectionSize) / 2), (long)((ContinentSectionHeight - TempleSectionSize) / 2), (long)TempleSectionSize, (long)TempleSectionSize);
	}

	public Rectangle GetCitadelTopLeftRect()
	{
		return new Rectangle(0L, 0L, (long)CitadelSectionSize, (long)CitadelSectionSize);
	}

	public Rectangle GetCitadelBottomRightRect()
	{
		return new Rectangle((long)(ContinentSectionWidth - CitadelSectionSize), (long)(ContinentSectionHeight - CitadelSectionSize), (long)CitadelSectionSize, (long)CitadelSectionSize);
	}

	public Rectangle GetCitadelTopRightRect()
	{
		return new Rectangle((long)(ContinentSectionWidth - CitadelSectionSize), 0L, (long)CitadelSectionSize, (long)CitadelSectionSize);
	}

	public Rectangle GetCitadelBottomLeftRect()
	{
		return new Rectangle(0L, (long)(ContinentSectionHeight - CitadelSectionSize), (long)CitadelSectionSize, (long)CitadelSectionSize);
	}

	/// <summary>
	/// The temple is tested first, then the citadels in the TempleBoundingBoxes order. A section
	/// outside all of them becomes its own 1x1 area.
	/// </summary>
	public Rectangle GetAreaAt(int x, int y)
	{
		Rectangle rectangle = GetTempleRect();
		if (!rectangle.Contains((long)x, (long)y))
		{
			rectangle = GetCitadelTopLeftRect();
			if (!rectangle.Contains((long)x, (long)y))
			{
				rectangle = GetCitadelBottomRightRect();
				if (!rectangle.Contains((long)x, (long)y))
				{
					rectangle = GetCitadelTopRightRect();
					if (!rectangle.Contains((long)x, (long)y))
					{
						rectangle = GetCitadelBottomLeftRect();
						if (!rectangle.Contains((long)x, (long)y))
						{
							rectangle = new Rectangle((long)x, (long)y, 1L, 1L);
						}
					}
				}
			}
		}
		return rectangle;
	}

	/// <summary>
	/// Returns the top-left position that centres the object of this level on the area: the scaled
	/// centre minus half its Dimension. For example, area (4,4,2,2) with section size 12 has centre
	/// 60, and Dimension 10 gives 55. Null or empty areas give null.
	/// </summary>
	private Point GetCenteredPoint(Rectangle area, int level)
	{
		Point result = null;
		if (area != null && area.Width > 0L && area.Height > 0L)
		{
			MapObject mapObject = MapObject.FindByIndex(8, level);
			result = area.Scale(SectionWidth, SectionHeight).Center;
			result.X = result.X - (long)mapObject.Dimension / 2L;
			result.Y = result.Y - (long)mapObject.Dimension / 2L;
		}
		return result;
	}

	public Point GetTemplePoint()
	{
		return GetCenteredPoint(GetTempleRect(), TempleLevel);
	}

	public Point GetCitadelTopLeftPoint()
	{
		return GetCenteredPoint(GetCitadelTopLeftRect(), 3);
	}

	public Point GetCitadelBottomRightPoint()
	{
		return GetCenteredPoint(GetCitadelBottomRightRect(), 3);
	}

	public Point GetCitadelTopRightPoint()
	{
		return GetCenteredPoint(GetCitadelTopRightRect(), 3);
	}

	public Point GetCitadelBottomLeftPoint()
	{
		return GetCenteredPoint(GetCitadelBottomLeftRect(), 3);
	}

	public Point GetSmallPointAt(int x, int y)
	{
		return GetCenteredPoint(new Rectangle((long)x, (long)y, 1L, 1L), 2);
	}

	public Point GetMediumPointAt(int x, int y)
	{
		return GetCenteredPoint(new Rectangle((long)x, (long)y, 1L, 1L), 1);
	}

	/// <summary>
	/// Uses the same order as GetCellDefinitionAt; the two chains must stay in step, or an id and
	/// its definition would describe different objects. Homeland corners use level 1 and all other
	/// sections level 2.
	/// </summary>
	public Point GetPointAt(int x, int y)
	{
		Point result = null;
		if (GetTempleRect().Contains((long)x, (long)y))
		{
			result = GetTemplePoint();
		}
		else if (GetCitadelTopLeftRect().Contains((long)x, (long)y))
		{
			result = GetCitadelTopLeftPoint();
		}
		else if (GetCitadelBottomRightRect().Contains((long)x, (long)y))
		{
			result = GetCitadelBottomRightPoint();
		}
		else if (GetCitadelTopRightRect().Contains((long)x, (long)y))
		{
			result = GetCitadelTopRightPoint();
		}
		else if (GetCitadelBottomLeftRect().Contains((long)x, (long)y))
		{
			result = GetCitadelBottomLeftPoint();
		}
		else if (GetTopLeftCorner().Contains((long)x, (long)y) || GetBottomRightCorner().Contains((long)x, (long)y) || GetTopRightCorner().Contains((long)x, (long)y) || GetBottomLeftCorner().Contains((long)x, (long)y))
		{
			result = GetMediumPointAt(x, y);
		}
		else
		{
			result = GetSmallPointAt(x, y);
		}
		return result;
	}

	public string GetCellId(int x, int y)
	{
		Point point = GetPointAt(x, y);
		return MapCell.CreateMapCellID(Id, (int)point.X, (int)point.Y);
	}

	public MapObject GetCellDefinitionAt(int x, int y)
	{
		MapObject result = null;
		if (GetTempleRect().Contains((long)x, (long)y))
		{
			result = MapObject.FindByIndex(8, TempleLevel);
		}
		else if (GetCitadelTopLeftRect().Contains((long)x, (long)y))
		{
			result = MapObject.FindByIndex(8, 3);
		}
		else if (GetCitadelBottomRightRect().Contains((long)x, (long)y))
		{
			result = MapObject.FindByIndex(8, 3);
		}
		else if (GetCitadelTopRightRect().Contains((long)x, (long)y))
		{
			result = MapObject.FindByIndex(8, 3);
		}
		else if (GetCitadelBottomLeftRect().Contains((long)x, (long)y))
		{
			result = MapObject.FindByIndex(8, 3);
		}
		else if (GetTopLeftCorner().Contains((long)x, (long)y) || GetBottomRightCorner().Contains((long)x, (long)y) || GetTopRightCorner().Contains((long)x, (long)y) || GetBottomLeftCorner().Contains((long)x, (long)y))
		{
			result = MapObject.FindByIndex(8, 1);
		}
		else
		{
			result = MapObject.FindByIndex(8, 2);
		}
		return result;
	}

	/// <summary>
	/// The object is chosen by the area's centre in section units. The result is a square with a
	/// side of MaxStack, centred on the scaled centre, e.g. MaxStack 6 at centre 60 starts at 57.
	/// </summary>
	private Rectangle GetCellRect(Rectangle area)
	{
		Rectangle result = null;
		MapObject mapObject = GetCellDefinitionAt((int)area.Center.X, (int)area.Center.Y);
		if (mapObject != null)
		{
			Point center = area.Scale(SectionWidth, SectionHeight).Center;
			result = new Rectangle(center.X - (long)mapObject.MaxStack / 2L, center.Y - (long)mapObject.MaxStack / 2L, (long)mapObject.MaxStack, (long)mapObject.MaxStack);
		}
		return result;
	}

	/// <summary>
	/// Homeland corners need no branch of their own, because GetCellRect already picks the level-1
	/// object for them.
	/// </summary>
	public Rectangle GetCellRectAt(int x, int y)
	{
		Rectangle result = null;
		if (GetTempleRect().Contains((long)x, (long)y))
		{
			result = GetCellRect(GetTempleRect());
		}
		else if (GetCitadelTopLeftRect().Contains((long)x, (long)y))
		{
			result = GetCellRect(GetCitadelTopLeftRect());
		}
		else if (GetCitadelBottomRightRect().Contains((long)x, (long)y))
		{
			result = GetCellRect(GetCitadelBottomRightRect());
		}
		else if (GetCitadelTopRightRect().Contains((long)x, (long)y))
		{
			result = GetCellRect(GetCitadelTopRightRect());
		}
		else if (GetCitadelBottomLeftRect().Contains((long)x, (long)y))
		{
			result = GetCellRect(GetCitadelBottomLeftRect());
		}
		else
		{
			result = GetCellRect(new Rectangle((long)x, (long)y, 1L, 1L));
		}
		return result;
	}

	/// <summary>
	/// The x and y values are map units and are turned into a section by integer division; the
	/// radius is half the object's Dimension.
	/// </summary>
	public bool IsNearAreaCenter(int x, int y)
	{
		bool result = false;
		MapObject mapObject = GetCellDefinitionAt(x / SectionWidth, y / SectionHeight);
		if (mapObject != null)
		{
			result = IsWithinCellRadius(x, y, mapObject.Dimension / 2);
		}
		return result;
	}

	public bool IsInsideCellRect(int x, int y)
	{
		Rectangle rectangle = GetCellRectAt(x / SectionWidth, y / SectionHeight);
		return rectangle.Contains((long)x, (long)y);
	}

	/// <summary>
	/// Tests a square of side 2 x radius around the area centre, not a circle, e.g. centre 60 with
	/// radius 5 covers 55 to 65.
	/// </summary>
	public bool IsWithinCellRadius(int x, int y, int radius)
	{
		bool result = false;
		Rectangle rectangle = GetAreaAt(x / SectionWidth, y / SectionHeight);
		if (rectangle != null && rectangle.Width > 0L && rectangle.Height > 0L)
		{
			rectangle = rectangle.Scale(SectionWidth, SectionHeight);
			rectangle = new Rectangle((long)rectangle.Center.X - (long)radius, (long)rectangle.Center.Y - (long)radius, (long)(radius * 2), (long)(radius * 2));
			result = rectangle.Contains((long)x, (long)y);
		}
		return result;
	}

	public bool IsInTemple(long x, long y)
	{
		return GetTempleRect().Scale(SectionWidth, SectionHeight).Contains(x, y);
	}

	public bool IsInCitadelTopLeft(long x, long y)
	{
		return GetCitadelTopLeftRect().Scale(SectionWidth, SectionHeight).Contains(x, y);
	}

	public bool IsInCitadelBottomRight(long x, long y)
	{
		return GetCitadelBottomRightRect().Scale(SectionWidth, SectionHeight).Contains(x, y);
	}

	public bool IsInCitadelTopRight(long x, long y)
	{
		return GetCitadelTopRightRect().Scale(SectionWidth, SectionHeight).Contains(x, y);
	}

	public bool IsInCitadelBottomLeft(long x, long y)
	{
		return GetCitadelBottomLeftRect().Scale(SectionWidth, SectionHeight).Contains(x, y);
	}

	/// <summary>
	/// Works in map units, unlike GetZoneIndex, which works in section units.
	/// </summary>
	public bool IsOutsideHomelands(int x, int y)
	{
		return !GetTopLeftCorner().Scale(SectionWidth, SectionHeight).Contains((long)x, (long)y) && !GetBottomRightCorner().Scale(SectionWidth, SectionHeight).Contains((long)x, (long)y) && !GetTopRightCorner().Scale(SectionWidth, SectionHeight).Contains((long)x, (long)y) && !GetBottomLeftCorner().Scale(SectionWidth, SectionHeight).Contains((long)x, (long)y);
	}

	public bool IsInHomelandZone(int x, int y, int zone)
	{
		bool result = false;
		switch (zone)
		{
		case 0:
			result = GetTopLeftCorner().Scale(SectionWidth, SectionHeight).Contains((long)x, (long)y);
			break;
		case 1:
			result = GetTopRightCorner().Scale(SectionWidth, SectionHeight).Contains((long)x, (long)y);
			break;
		case 2:
			result = GetBottomRightCorner().Scale(SectionWidth, SectionHeight).Contains((long)x, (long)y);
			break;
		case 3:
			result = GetBottomLeftCorner().Scale(SectionWidth, SectionHeight).Contains((long)x, (long)y);
			break;
		}
		return result;
	}

	/// <summary>
	/// True only for map units inside some homeland corner other than this zone's own; for a zone
	/// outside 0 to 3, every homeland tile counts.
	/// </summary>
	public bool IsOutsideZone(int x, int y, int zone)
	{
		return !IsOutsideHomelands(x, y) && !IsInHomelandZone(x, y, zone);
	}

	public bool IsInTargetRange(int x, int y)
	{
		bool result = false;
		if (Details != null && Details.jpm != null)
		{
			Rectangle rectangle = GetTargetRect((int)Details.jpm.X, (int)Details.jpm.Y);
			result = rectangle.Contains((long)x, (long)y);
		}
		return result;
	}

	/// <summary>
	/// Square of side 2 x MaxTabsVisible; an odd coordinate shifts it one unit forward. For
	/// example, with MaxTabsVisible 3, x 7 gives 5 to 11 and x 6 gives 3 to 9.
	/// </summary>
	public Rectangle GetTargetRect(int x, int y)
	{
		return new Rectangle
		{
			X = x - GameSettings2.Current.MaxTabsVisible + x % 2,
			Y = y - GameSettings2.Current.MaxTabsVisible + y % 2,
			Width = GameSettings2.Current.MaxTabsVisible * 2,
			Height = GameSettings2.Current.MaxTabsVisible * 2
		};
	}

	/// <summary>
	/// The corners are tested in the order 0, 2, 1, 3 but numbered clockwise. If corners overlap,
	/// the first match wins; sections outside every corner give -1.
	/// </summary>
	public int GetZoneIndex(int x, int y)
	{
		int result = -1;
		if (GetTopLeftCorner().Contains((long)x, (long)y))
		{
			result = 0;
		}
		else if (GetBottomRightCorner().Contains((long)x, (long)y))
		{
			result = 2;
		}
		else if (GetTopRightCorner().Contains((long)x, (long)y))
		{
			result = 1;
		}
		else if (GetBottomLeftCorner().Contains((long)x, (long)y))
		{
			result = 3;
		}
		return result;
	}

	/// <summary>
	/// With MapGrid loaded, the callback runs at once on the caller's thread. Otherwise it is
	/// queued and set to null so it does not run now. Only the first queued callback sends the load
	/// request, and later ones wait for the same response.
	/// </summary>
	public void RunWhenLoaded(Action callback)
	{
		if (MapGrid == null)
		{
			lock (this)
			{
				if (MapGrid == null)
				{
					pendingMapCallbacks.Add(callback);
					callback = null;
					if (pendingMapCallbacks.Count == 1)
					{
						new AllianceRequest().WithRequest(new LordInfoRequest
						{
							PlayerName = Id
						}).SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(OnMapLoaded));
					}
				}
			}
		}
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// An existing MapGrid is kept. Callbacks run while the lock is held, so one that calls
	/// RunWhenLoaded re-enters and runs at once. Each exception is logged, so the remaining
	/// callbacks still run. On a failed response, the queue is left as it is.
	/// </summary>
	private void OnMapLoaded(MapCellResponse2 response, ManagedSocket socket)
	{
		if (BaseResponse.SUCCESS(response))
		{
			lock (this)
			{
				if (MapGrid == null)
				{
					MapGrid = response.Resources;
				}
				for (int i = 0; i < pendingMapCallbacks.Count; i++)
				{
					try
					{
						pendingMapCallbacks[i].Invoke();
					}
					catch (Exception e)
					{
						DebugLog.LogException(e);
					}
				}
				pendingMapCallbacks.Clear();
			}
		}
	}

	[Singleton]
	public int DisplayName
	{
		get
		{
			return KingdomId;
		}
	}

	[Singleton]
	public int Seed
	{
		get
		{
			return KingdomId;
		}
	}

	public bool IsMapTypeAvailable(int x, int y)
	{
		return IsNearAreaCenter(x, y);
	}

	public bool IsPositionInternationalWaters(Continent other)
	{
		return IsSameContinent(other);
	}

	/// <summary>
	/// A guild homeland tile of the loaded grid.
	/// </summary>
	public bool IsPositionHomeland(int x, int y)
	{
		return MapGrid != null && MapGrid.IsHomelandTile(x, y);
	}

	public bool IsSlotOccupied(int x, int y)
	{
		return IsInsideCellRect(x, y);
	}
}
