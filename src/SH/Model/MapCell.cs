/*
 * Models one map tile as the current player sees it. It holds the tile's type, level, owner,
 * timers, loot and gift, and from these, WorldMap.Current, Player.Current and ServerClock it
 * derives ownership, contest timing, area membership, names and geometry. Most derived values read
 * Continent, which is looked up from MapCellID on every access, and Info, which is looked up from
 * Type and Level, so both must resolve before those members are read. Fresh data comes in through
 * Assign, which copies a cell with the same coordinates into this one. Static helpers build and
 * parse IDs of the form continent-x|y.
 */
using Mineria.Data;
using System;
using UnityEngine;
namespace SH.Model {
	public class MapCell : ObservableEntity , IAssignable , ITimestampBasedCacheItem {
		/// <summary>
		/// Type codes stored in Type. Together with Level they select the MapObject definition
		/// through Info, and the switches in Name, IsOpenForMarch and IsUnderAttack branch on them.
		/// </summary>
		public const int MAP_CELL_TYPE_LAND = 0x000 ;
		public const int MAP_CELL_TYPE_CITY = 0x001 ;
		public const int MAP_CELL_TYPE_LAKE = 0x002 ;
		public const int MAP_CELL_TYPE_MOUNTAIN = 0x003 ;
		public const int MAP_CELL_TYPE_FOREST = 0x004 ;
		public const int MAP_CELL_TYPE_NPC_MINE = 0x005 ;
		public const int MAP_CELL_TYPE_CRYSTAL = 0x006 ;
		public const int MAP_CELL_TYPE_MITHRIL = 0x007 ;
		public const int MAP_CELL_TYPE_TEMPLE = 0x008 ;
		public const int MAP_CELL_TYPE_NPC_BARRACK = 0x009 ;
		public const int MAP_CELL_TYPE_NPC_HUT = 0x00a ;
		public const int MAP_CELL_TYPE_TELEPORT = 0x00b ;
		public const int MAP_CELL_TYPE_BOUNDARY = 0x00c ;
		public const int MAP_CELL_TYPE_MARCH = 0x00d ;
		public const int MAP_CELL_TYPE_DESTROYED = 0x00e ;
		public const int MAP_CELL_TYPE_MARK = 0x00f ;
		public const int MAP_CELL_TYPE_KINGDOM = 0x010 ;
		public const int MAP_CELL_TYPE_GOLD = 0x011 ;
		public const int MAP_CELL_TYPE_ARENA = 0x012 ;
		public const int MAP_CELL_TYPE_GEM = 0x013 ;
		public const int MAP_CELL_TYPE_ORC_HITTER = 0x014 ;
		public const int MAP_CELL_TYPE_GIFT = 0x015 ;
		public const int MAP_CELL_TYPE_THRONE = 0x016 ;

		/// <summary>
		/// Values carried in ChangeType. Assign only copies that value and nothing here reads it.
		/// </summary>
		public const int MAP_CELL_CHANGE_NONE = 0x000 ;
		public const int MAP_CELL_CHANGE_NEW = 0x001 ;
		public const int MAP_CELL_CHANGE_UPDATE = 0x002 ;
		public const int MAP_CELL_CHANGE_REMOVE = 0x003 ;
		
		public const int MAP_CELL_WALL_S = 0x1 ;
		public const int MAP_CELL_WALL_E = 0x2 ;
		public const int MAP_CELL_WALL_N = 0x3 ;
		public const int MAP_CELL_WALL_W = 0x4 ;
		public const int MAP_CELL_WALL_S_RED = 0x5 ;
		public const int MAP_CELL_WALL_E_RED = 0x6 ;
		public const int MAP_CELL_WALL_N_RED = 0x7 ;
		public const int MAP_CELL_WALL_W_RED = 0x8 ;
		
		/// <summary>
		/// Single-bit area flags. Continent.GetCellFlags returns a combination of them for a cell
		/// and player, and each IsInside/IsBehind property below tests one bit with &amp;.
		/// </summary>
		public const int MAP_AREA_HOMELAND = 0x0001;
		public const int MAP_AREA_FOREIGN_LAND = 0x0002;
		public const int MAP_AREA_WARZONE = 0x0004;
		public const int MAP_AREA_BEHIND_WALL = 0x0008;
		public const int MAP_AREA_TEMPLE = 0x0010;
		public const int MAP_AREA_FOREIGN_SECTION = 0x0020;
		public const int MAP_AREA_GUILD_HOMELAND = 0x0040;

		/// <summary>
		/// Bit in Flag that IsThrone tests.
		/// </summary>
		public const int MAP_CELL_FLAG_THRONE = 0x0001 ;

		public const string MAP_CELL_WALL_KINGDOM = "kingdom-wall" ;
		public const string MAP_CELL_WALL_FACTION = "faction-wall" ;
		public const string MAP_CELL_WALL_GUILD = "guild-wall" ;

		[ StringKey( "ID" ) ]
		public string 	MapCellID;

		/// <summary>
		/// The private Singleton fields are the backing stores for the keyed properties below,
		/// whose setters call SetProperty. The public fields MapCellID, X, Y, CityID and LastUpdate
		/// are written directly.
		/// </summary>
		[ Singleton ]
		private int				m_Type;

		[ StringKey( "B" ) ]
		public int 		X;

		[ StringKey( "C" ) ]
		public int 		Y;

		[ Singleton ]
		private int				m_Level;
		
		[ Singleton ]
		private LordInfo		m_Lord;

		[ StringKey( "F" ) ]
		public string CityID;

		[ StringKey( "G" ) ]
		public DateTime LastUpdate;

		[ Singleton ]
		private DateTime		m_ProtectedUntil;

		[ Singleton ]
		private DateTime		m_LastAttack;
		
		[ Singleton ]
		private DateTime		m_LastSpy;

		[ Singleton ]
		private ResourceLoot	m_Loot;

		[ Singleton ]
		private DateTime 		m_AttackLock;

		[ Singleton ]
		private ResourceInfo 	m_Resource;
		
		[ Singleton ]
		private DateTime 		m_LastOwned;
		
		[ Singleton ]
		private DateTime 		m_ContestedUntil;

		[ Singleton ]
		private DateTime 		m_Expire;
		
		[ Singleton ]
		private MapCellGiftInfo		m_Gift;

		[ Singleton ]
		private int 		m_Flag;

		[ Singleton ]
		public int ChangeType;


		[ Singleton ]
		private Army 			m_Army;
		
		public MapCell( ) {
		}

		[ Singleton ]
		public Continent Continent
		{
			get { return WorldMap.Current.GetContinentById( MapCellID ); }
		}

		[ Singleton ]
		public Continent Kingdom
		{
			// Only a kingdom-type cell with a non-empty CityID resolves to a continent, with
			// CityID used as that continent's ID. Every other cell returns null.
			get
			{
				Continent result;
				if( Type == MAP_CELL_TYPE_KINGDOM && !String.IsNullOrEmpty( CityID ) ) {
					result = WorldMap.Current.FindContinent( CityID );
				}
				else {
					result = null;
				}
				return result;
			}
		}

		//////////////////////////////////////////////////
		#region Properties - Main
		//////////////////////////////////////////////////
		
		[ StringKey( "A" ) ]
		public int Type
		{
			get { return m_Type; }
			set { SetProperty( ref m_Type , value ); }
		}

		[ StringKey( "D" ) ]
		public int Level
		{
			get { return m_Level; }
			set { SetProperty( ref m_Level , value ); }
		}
		
		[ StringKey( "E" ) ]
		public LordInfo Lord
		{
			get { return m_Lord; }
			set { SetProperty( ref m_Lord , value ); }
		}
		
		[ StringKey( "H" ) ]
		public DateTime ProtectedUntil
		{
			get { return m_ProtectedUntil; }
			set { SetProperty( ref m_ProtectedUntil , value ); }
		}
		
		[ StringKey( "I" ) ]
		public DateTime LastAttack
		{
			get { return m_LastAttack; }
			set { SetProperty( ref m_LastAttack , value ); }
		}
		
		[ StringKey( "J" ) ]
		public DateTime LastSpy
		{
			get { return m_LastSpy; }
			set { SetProperty( ref m_LastSpy , value ); }
		}
		
		[ StringKey( "K" ) ]
		public ResourceLoot Loot
		{
			get { return m_Loot; }
			set { SetProperty( ref m_Loot , value ); }
		}
		
		[ StringKey( "L" ) ]
		public DateTime AttackLock
		{
			get { return m_AttackLock; }
			set { SetProperty( ref m_AttackLock , value ); }
		}
		
		[ StringKey( "M" ) ]
		public ResourceInfo Resource
		{
			get { return m_Resource; }
			set { SetProperty( ref m_Resource , value ); }
		}
		
		[ StringKey( "N" ) ]
		public DateTime LastOwned
		{
			get { return m_LastOwned; }
			set { SetProperty( ref m_LastOwned , value ); }
		}
		
		[ StringKey( "O" ) ]
		public DateTime ContestedUntil
		{
			get { return m_ContestedUntil; }
			set { SetProperty( ref m_ContestedUntil , value ); }
		}
		
		[ StringKey( "P" ) ]
		public DateTime Expire
		{
			get { return m_Expire; }
			set { SetProperty( ref m_Expire , value ); }
		}
		
		[ StringKey( "Q" ) ]
		public MapCellGiftInfo Gift {
			get { return m_Gift; }
			set { SetProperty( ref m_Gift , value ); }
		}
		
		[ StringKey( "R" ) ]
		public int Flag {
			get { return m_Flag; }
			set { SetProperty( ref m_Flag , value ); }
		}

		[ Singleton ]
		public Army Army
		{
			get { return m_Army; }
			set { SetProperty( ref m_Army , value ); }
		}
		
		#endregion

		/// <summary>
		/// Copies only from another MapCell at the same X and Y and otherwise does nothing. Army is
		/// not copied. BeginUpdate and EndUpdate bracket the property writes so they are applied as
		/// one batch.
		/// </summary>
		public void Assign( object obj ) {
			MapCell cell = obj as MapCell;
			if( cell != null && X == cell.X && Y == cell.Y ) {
				BeginUpdate( );

				MapCellID	= cell.MapCellID;
				Type		= cell.Type;
				Level		= cell.Level;
				Lord		= cell.Lord;
				Loot		= cell.Loot;
				CityID		= cell.CityID;
				LastUpdate	= cell.LastUpdate;
				ChangeType = cell.ChangeType;

				ProtectedUntil		= cell.ProtectedUntil;
				LastAttack			= cell.LastAttack;
				LastSpy				= cell.LastSpy;
				AttackLock			= cell.AttackLock;
				Resource			= cell.Resource;
				LastOwned			= cell.LastOwned;
				ContestedUntil		= cell.ContestedUntil;
				Expire				= cell.Expire;
				Gift				= cell.Gift;
				Flag 				= cell.Flag;

				EndUpdate( );
			}
		}

		/// <summary>
		/// ItemID and Timestamp are the cache key and cache freshness, mapped to MapCellID and
		/// LastUpdate.
		/// </summary>
		public string ItemID {
			get { return MapCellID; }
		}

		public DateTime Timestamp {
			get { return LastUpdate; }
		}

		[ Singleton ]
		public Vector2 Center
		{
			// Uses integer division, so a tile with Dimension 3 at (10,20) has its center at
			// (11,21). Even sizes are offset by exactly half.
			get { return ( Vector2 ) new Point( X + Info.Dimension / 2 , Y + Info.Dimension / 2 ); }
		}

		[ Singleton ]
		public Vector2 CenterMapLocation
		{
			get { return Continent.ToWorldPosition( Center ); }
		}
		
		[ Singleton ]
		public MapPoint CenterMapPoint
		{
			get
			{
				Vector2 center = Center;
				return new MapPoint 
				{
					mapService = Continent ,
					X = center.x ,
					Y = center.y
				};
			}
		}

		[ Singleton ]
		public int SectionX
		{
			get { return X / Continent.SectionWidth; }
		}
		
		[ Singleton ]
		public int SectionY
		{
			get { return Y / Continent.SectionHeight; }
		}

		[ Singleton ]
		public MapCellInfo Section
		{
			get
			{
                // Returns null when the continent has no MapGrid yet, so callers must handle a
                // missing section.
                MapCellInfo s = null;
                if (Continent.MapGrid != null)
                {
                   s = Continent.MapGrid.GetSection(X, Y);
                }
				return s;
			}
		}
		
		[ Singleton ]
		public bool IsProtected
		{
			// Strict comparison, so protection ends at the exact ProtectedUntil instant.
			get { return m_ProtectedUntil > ServerClock.GetServerNow( ); }
		}

		[ Singleton ]
		public DateTime ContestedPeriod
		{
			get
			{
				// Only an owned temple has a contest window. Every other cell returns
				// DateTime.MinValue, which makes the ContestPeriod properties below report zero.
				if( Type == MAP_CELL_TYPE_TEMPLE && HasOwner ) {
					// If the stored end is older than the latest ownership change, a new end is
					// computed as LastOwned plus the seconds MapGrid.GetOwnerAt returns for this
					// section and the owner's faction. The getter writes it back through the
					// ContestedUntil setter, so later reads reuse it.
					if( ContestedUntil < LastOwned ) {
						ContestedUntil = LastOwned.AddSeconds( Continent.MapGrid.GetOwnerAt( SectionX , SectionY , Lord.Faction ) );
					}
					return ContestedUntil;
				}
				
				return DateTime.MinValue;
			}
		}
		
		[ Singleton ]
		public int ContestPeriodLength
		{
			get
			{
				int result = 0;
				// Whole seconds from LastOwned to the contest end, truncated by the int cast, or 0
				// when the end is not later than LastOwned.
				if( LastOwned < ContestedPeriod ) {
					result = ( int ) ( ContestedPeriod - LastOwned ).TotalSeconds;
				}
				return result;
			}
		}
		
		[ Singleton ]
		public int ContestPeriodElapsed
		{
			get
			{
				int result = 0;
				if( ServerClock.GetServerNow( ) > LastOwned ) {
					result = ( int ) ( ServerClock.GetServerNow( ) - LastOwned ).TotalSeconds;
				}
				return result;
			}
		}
		
		[ Singleton ]
		public float ContestPeriodElapsedPercent
		{
			// Clamped to 0..1. With a 3600 s period, 900 s elapsed gives 0.25 and 4000 s elapsed
			// gives 1, not 1.11. A zero-length period gives 0.
			get
			{
				float result = 0f;
				if( ContestPeriodLength > 0 ) {
					result = ( float ) ContestPeriodElapsed / ( float ) ContestPeriodLength;
				}
				return Math.Max( 0f , Math.Min( 1f , result ) );
			}
		}
		
		[ Singleton ]
		public int ContestPeriodRemaining
		{
			get
			{
				int result = 0;
				// Stays 0 once the contest end has passed, and never goes negative.
				if( ServerClock.GetServerNow( ) < ContestedPeriod ) {
					result = ( int ) ( ContestedPeriod - ServerClock.GetServerNow( ) ).TotalSeconds;
				}
				return result;
			}
		}
		
		[ Singleton ]
		public bool IsTempleContested
		{
			get { return Type == MAP_CELL_TYPE_TEMPLE && HasOwner && ServerClock.GetServerNow( ) < ContestedPeriod; }
		}
		
		[ Singleton ]
		public bool IsTempleProtected
		{
			get { return Type == MAP_CELL_TYPE_TEMPLE && IsProtected; }
		}

		[ Singleton ]
		public bool IsHomeland
		{
			get { return Continent.Id == Player.Current.Continent.Id; }
		}

		[ Singleton ]
		public bool IsResource 
		{
			get { return Info.Kind == 3; }
		}
		
		[ Singleton ]
		public bool IsVillage {
			get { return Info.Kind == 2; }
		}
		
		[ Singleton ]
		public bool IsMonster {
			get { return Info.Kind == 6; }
		}
		
		[ Singleton ]
		public bool IsThrone {
			get { return ( Flag & MAP_CELL_FLAG_THRONE ) > 0 ; }
		}
		
		[ Singleton ]
		public bool IsCollisionTarget
		{
			// Scans only continents with NotificationSubscribed. It looks for a marching army not
			// owned by the current player whose target has this MapCellID and is not a temple. The
			// outer loop condition and the inner break stop at the first match.
			get
			{
				bool result = false;
				for( int i = 0 ; i < WorldMap.Current.Continents.Length && result == false ; i ++ ) {
					if( WorldMap.Current.Continents[ i ].NotificationSubscribed ) {
						foreach( Army army in WorldMap.Current.Continents[ i ].MarchingArmies.Items ) {
							if( army.IsOwnedBy( Player.Current ) == false && army.IsMarching && army.Target != null && army.Target.Type != MAP_CELL_TYPE_TEMPLE && army.Target.MapCellID == MapCellID ) {
								result = true;
								break;
							}
						}
					}
				}
				return result;
			}
		}
		
		[ Singleton ]
		public string Coords
		{
			get
			{
				// With a continent, formats the localized coordinate text with the kingdom ID.
				// Without one, falls back to plain "x,y" of the center truncated to ints.
				if( Continent != null ) {
					return String.Format( Localization.Get( "TILE_COORDS_2" ) , Continent.KingdomId , ( int ) Center.x , ( int ) Center.y );
				}
				return LocalCoords;
			}
		}
		
		[ Singleton ]
		public string LocalCoords
		{
			get { return String.Format( "{0},{1}" , ( int ) Center.x , ( int ) Center.y ); }
		}

		[ Singleton ]
		public bool IsUnderAttack 
		{
			get
			{
				bool result = false;
				
				// An attack is shown while AttackLock plus a settings-based window is still after
				// server now. Temples take that window from MaxToastCount and other cells from
				// ToastDurationSeconds.
				switch( Type ) {
				case MAP_CELL_TYPE_TEMPLE:
					result = AttackLock.AddSeconds( GameSettings2.Current.MaxToastCount ) > ServerClock.GetServerNow( );
					break;

				default:
					result = AttackLock.AddSeconds( GameSettings2.Current.ToastDurationSeconds ) > ServerClock.GetServerNow( );
					break;
				}
				return result;
			}
		}
		
		[ Singleton ]
		public int TempleOwnerFaction
		{
			get
			{
				// Returns -1 when there is no lord.
				int result;
				if( Lord != null ) {
					result = Lord.Faction;
				}
				else {
					result = -1;
				}
				return result;
			}
		}
		
		[ Singleton ]
		public int OwnerFaction
		{
			get
			{
				int result;
				// Returns -1 when the continent has no MapGrid. GetSection's result is
				// dereferenced without a null check.
				if( Continent.MapGrid != null ) {
					result = Continent.MapGrid.GetSection( X , Y ).ownerFaction;
				}
				else {
					result = -1;
				}
				return result;
			}
		}
		
		[ Singleton ]
		public bool IsInsideWarzone
		{
			get { return ( Continent.GetCellFlags( X , Y , Player.Current ) & MAP_AREA_WARZONE ) > 0; }
		}

		[ Singleton ]
		public bool IsInsideHomeland
		{
			get { return ( Continent.GetCellFlags( X , Y , Player.Current ) & MAP_AREA_HOMELAND ) > 0; }
		}
		
		[ Singleton ]
		public bool IsInsideForeignLand
		{
			get { return ( Continent.GetCellFlags( X , Y , Player.Current ) & MAP_AREA_FOREIGN_LAND ) > 0; }
		}
		
		[ Singleton ]
		public bool IsInsideForeignSection
		{
			get { return ( Continent.GetCellFlags( X , Y , Player.Current ) & MAP_AREA_FOREIGN_SECTION ) > 0; }
		}
		
		[ Singleton ]
		public bool IsInsideTempleArea
		{
			get { return ( Continent.GetCellFlags( X , Y , Player.Current ) & MAP_AREA_TEMPLE ) > 0; }
		}
		
		[ Singleton ]
		public bool IsBehindHomelandWall
		{
			get { return ( Continent.GetCellFlags( X , Y , Player.Current ) & MAP_AREA_BEHIND_WALL ) > 0; }
		}

		[ Singleton ]
		public bool IsInsideGuildHomeland
		{
			get { return ( Continent.GetCellFlags( X , Y , Player.Current ) & MAP_AREA_GUILD_HOMELAND ) > 0; }
		}

		[ Singleton ]
		public bool IsInsideOtherGuildHomeland
		{
			get
			{
				bool result = false;
				Continent continent = Continent;
				// Requires an active guild war and the guild-homeland bit. The section must exist
				// and must not be contested by the current player's guild.
				if( continent.IsUnderGuildWar && IsInsideGuildHomeland ) {
					MapCellInfo section = continent.MapGrid.GetSection( X , Y );
					result = section != null && !section.IsContestingGuild( Player.Current.GuildInfo );
				}
				return result;
			}
		}
		
		[ Singleton ]
		public bool IsInsideOtherGuildSection
		{
			get
			{
				bool result = false;
				Continent continent = Continent;
				// The section must have a sectionGuild that the player's guild does not contest.
				// IsInsideGuildSection below is the same test with the contest check inverted.
				if( continent.IsUnderGuildWar ) {
					MapCellInfo section = continent.MapGrid.GetSection( X , Y );
					result = section != null && section.sectionGuild != null && !section.IsContestingGuild( Player.Current.GuildInfo );
				}
				return result;
			}
		}
		
		[ Singleton ]
		public bool IsInsideGuildSection
		{
			get
			{
				bool result = false;
				Continent continent = Continent;
				if( continent.IsUnderGuildWar ) {
					MapCellInfo section = continent.MapGrid.GetSection( X , Y );
					result = section != null && section.sectionGuild != null && section.IsContestingGuild( Player.Current.GuildInfo );
				}
				return result;
			}
		}
		
		[ Singleton ]
		public bool IsGuildConquerTarget
		{
			get
			{
				bool result = false;
				// Only temples count, and only when the player is in a guild. A section the guild
				// already contests counts at once. Otherwise the guild's HasConquerTarget must
				// return 1 for this cell.
				if( Type == MAP_CELL_TYPE_TEMPLE && Player.Current.CurrentGuild != null ) {
					MapCellInfo section = Continent.MapGrid.GetSection( X , Y );
					if( section.IsContestingGuild( Player.Current.GuildInfo ) ) {
						result = true;
					}
					else {
						result = Player.Current.CurrentGuild.HasConquerTarget( MapCellID ) == 1;
					}
				}
				return result;
			}
		}
		
		[ Singleton ]
		public bool IsGuildConquerTargetCandidate
		{
			get
			{
				// A candidate is a temple not yet among the guild's targets (HasConquerTarget
				// returns 0). The player must hold permission 8192 and the guild must have target
				// slots left.
				return Type == MAP_CELL_TYPE_TEMPLE && Player.Current.CurrentGuild != null && Player.Current.HasGuildPermission( 8192 ) && Player.Current.CurrentGuild.AvailableConquerTargetCount > 0 && Player.Current.CurrentGuild.HasConquerTarget( MapCellID ) == 0;
			}
		}

		[ Singleton ]
		public bool IsExpired
		{
			// Only definitions marked perishable can expire. The cell is expired once Expire is
			// strictly before server now.
			get { return Info.IsPerishable && Expire < ServerClock.GetServerNow( ); }
		}
		
		[ Singleton ]
		public bool IsInsideArena
		{
			get { return Continent.IsArena; }
		}
		
		[ Singleton ]
		public bool IsInsideOpenArena
		{
			get { return Continent.IsArenaOpenAt( Center ); }
		}
		
		[ Singleton ]
		public int Zone
		{
			// Numbers sections from 1, column by column. With section size 100 and
			// ContinentSectionWidth 4, X=250 and Y=130 give 2*4 + 1 + 1 = 10.
			get { return X / Continent.SectionWidth * Continent.ContinentSectionWidth + Y / Continent.SectionHeight + 1; }
		}
		
		/// <summary>
		/// Reverses Zone: zone 10 with ContinentSectionWidth 4 gives (9/4, 9%4) = (2,1).
		/// </summary>
		public static Point ZoneToSection( Continent continent , int zone ) {
			return new Point {
				X = ( zone - 1 ) / continent.ContinentSectionWidth ,
				Y = ( zone - 1 ) % continent.ContinentSectionWidth
			};
		}
		
		/// <summary>
		/// Id format is "continent-x|y", for example "c1-10|20".
		/// </summary>
		public static string CreateMapCellID( string continentID , int x , int y ) {
			// Placeholder {2} puts continentID first although it is the first parameter, and x and
			// y fill {0} and {1}.
			return String.Format( "{2}-{0}|{1}", x , y , continentID );
		}
		
		public static MapPoint MapPointFromMapCellID( string mapCellID )
		{
			MapPoint result = new MapPoint {
			};
			
			// The continent prefix plus one character for '-' is stripped, and the rest is split
			// at the first '|'. Int32.Parse throws on non-numeric parts, and a missing '|' makes
			// Substring throw.
			string continentID = Continent.GetIdPrefix( mapCellID );
			result.mapService = WorldMap.Current.FindContinent( continentID );
			
			mapCellID = mapCellID.Substring( continentID.Length + 1 );
			result.X = Int32.Parse( mapCellID.Substring( 0 , mapCellID.IndexOf( '|' ) ) );
			result.Y = Int32.Parse( mapCellID.Substring( mapCellID.IndexOf( '|' ) + 1 ) );
			
			return result;
		}
		
		public static MapCell Create( int type , int level , string mapCellID ) {
			string continentID = Continent.GetIdPrefix( mapCellID );
			// Reads x in place, between prefix plus '-' and '|'. For "c1-10|20" the start is 3 and
			// the length is 5-2-1 = 2, giving "10".
			int x = Int32.Parse( mapCellID.Substring( continentID.Length + 1 , mapCellID.IndexOf( '|' ) - continentID.Length - 1 ) );
			int y = Int32.Parse( mapCellID.Substring( mapCellID.IndexOf( '|' ) + 1 ) );
			return Create( type , x , y , level , continentID );
		}
		
		public static MapCell Create( int type , int x , int y , int level , string continentID ) {
			// A new cell has no city and LastUpdate is DateTime.MinValue, so any cached entry with
			// a real timestamp is newer.
			return new MapCell {
				MapCellID = CreateMapCellID( continentID , x , y ) ,
				Type = type ,
				X = x ,
				Y = y ,
				Level = level ,
				CityID = null ,
				LastUpdate = DateTime.MinValue
			};
		}

		#region Properties - UI

		[ Singleton ]
		public string Name 
		{
			get
			{
				// Starts from the definition name, and the switch replaces it per type.
				string result = Info.Name;
				switch( Type ) {
				case MAP_CELL_TYPE_LAND:
					if( HasOwner ) {
						// HasOwner already implies Lord is set. Another player's land shows that
						// lord's name and the player's own land shows the "yours" text. A
						// stationed army's name is appended after a comma.
						result = ( Lord != null && Lord.UserID != Player.Current.Id ? String.Format( Localization.Get( "TILE_NAME_LAND_OWNED" ) , Lord.Name ) : Localization.Get( "TILE_NAME_LAND_OWNED_YOU" ) );
						if( this.Army != null ) {
							result = String.Format( "{0}, {1}" , result , Army.Name );
						}
					}
					break;
				case MAP_CELL_TYPE_TEMPLE:
					if( Info.IsCitadel ) {
						// Compares this cell's origin with each of the continent's four citadel
						// corner points to choose a suffix. If several corners match, the last
						// matching check wins.
						Point citadel = Continent.GetCitadelTopRightPoint( );
						if( citadel != null && citadel.X == X && citadel.Y == Y ) {
							result = String.Format( Localization.Get( "TILE_NAME_CITADEL_2" ) , Info.Name , Localization.Get( "TILE_NAME_CITADEL_2_SUFFIX_TEUTON" ) );
						}
						citadel = Continent.GetCitadelBottomLeftPoint( );
						if( citadel != null && citadel.X == X && citadel.Y == Y ) {
							result = String.Format( Localization.Get( "TILE_NAME_CITADEL_2" ) , Info.Name , Localization.Get( "TILE_NAME_CITADEL_2_SUFFIX_ROMAN" ) );
						}
						citadel = Continent.GetCitadelTopLeftPoint( );
						if( citadel != null && citadel.X == X && citadel.Y == Y ) {
							result = String.Format( Localization.Get( "TILE_NAME_CITADEL_2" ) , Info.Name , Localization.Get( "TILE_NAME_CITADEL_2_SUFFIX_DROW" ) );
						}
						citadel = Continent.GetCitadelBottomRightPoint( );
						if( citadel != null && citadel.X == X && citadel.Y == Y ) {
							result = String.Format( Localization.Get( "TILE_NAME_CITADEL_2" ) , Info.Name , Localization.Get( "TILE_NAME_CITADEL_2_SUFFIX_ORC" ) );
						}
					}
					break;				
				case MAP_CELL_TYPE_KINGDOM:
					if( !String.IsNullOrEmpty( CityID ) ) {
						Continent continent = WorldMap.Current.FindContinent( CityID );
						result = continent.KingdomNameWithID;
					}
					break;
				case MAP_CELL_TYPE_CITY :
				case MAP_CELL_TYPE_LAKE :
				case MAP_CELL_TYPE_MOUNTAIN :	
				case MAP_CELL_TYPE_FOREST :
				case MAP_CELL_TYPE_GIFT:
					// Name is already set
					break;
				default:
					// Types not listed above show the definition name formatted with Level.
					result = String.Format( Localization.Get( "TILE_NAME_OTHER" ) , Info.Name , Level );
					break;
				}
				return result;
			}
		}

		[ Singleton ]
		public string NameWithRegion
		{
			get
			{
				var result = Name;
				// Only temples get the Zone number appended, for example "Name (10)".
				if( Type == MAP_CELL_TYPE_TEMPLE )
					result = String.Format( "{0} ({1})" , result , Zone );
				return result;
			}
		}

		[ Singleton ]
		public string Key
		{
			get { return MapCellID; }
		}
		
		#endregion
	
		#region Methods
		
		[ Singleton ]
		public MapObject Info
		{
			// Resolved again on every access from Type and Level. Most geometry, naming and kind
			// checks depend on it.
			get { return MapObject.FindByIndex( Type , Level ); }
		}

		[ Singleton ]
		public MapObject SectionTempleInfo
		{
			get { return Continent.GetCellDefinitionAt( SectionX , SectionY ); }
		}

		[ Singleton ]
		public Rectangle BoundingBox
		{
			get { return new Rectangle { X = X , Y = Y , Width = Info.Dimension , Height = Info.Dimension }; }
		}
		
		[ Singleton ]
		public Rectangle MapBoundingBox
		{
			get
			{
				Continent continent = Continent;
				Rectangle result = BoundingBox;
				// Shifts the local box by the continent's grid slot times the world map size.
				// GridX 2, mapWidth 1000 and X 50 give 2050.
				result.X += continent.GridX * WorldMap.Current.mapWidth;
				result.Y += continent.GridY * WorldMap.Current.mapHeight;
				return result;
			}
		}

		[ Singleton ]
		public MapPoint Location
		{
            get 
            {
                return new MapPoint { mapService = Continent, X = X, Y = Y };
            }
		}
		
		[ Singleton ]
		public Vector2 MapLocation
		{
			get
			{
				Continent continent = Continent;
				return new Vector2( X + continent.GridX * WorldMap.Current.mapWidth , Y + continent.GridY * WorldMap.Current.mapHeight );
			}
		}

		[ Singleton ]
		public bool HasOwner
		{
			// An owner needs both a lord and a non-empty UserID.
			get { return Lord != null && !String.IsNullOrEmpty( Lord.UserID ); }
		}

		[ Singleton ]
		public bool IsOwnedByRivalKingdom
		{
			get
			{
				bool result = false;
				if( HasOwner ) {
					// Owned cells follow the owner's continent and unowned cells follow the cell's
					// own continent.
					result = Lord.Continent != null && Lord.Continent.IsKvKOpponent;
				}
				else {
					result = Continent != null && Continent.IsKvKOpponent;
				}
				return result;
			}
		}
		
		[ Singleton ]
		public bool IsNextGiftAvailable
		{
			get
			{
				bool result = false;
				if( Type == MapCell.MAP_CELL_TYPE_GIFT && !IsExpired && Gift != null ) {
					// True when the next refresh lands more than 2 seconds before the cell
					// expires.
					result = ( Expire - Gift.NextRefresh ).TotalSeconds > 2d;
				}
				return result;
			}
		}
		
		public bool IsOwnedBy( Player user )
		{
			return Lord != null && Lord.UserID == user.Id;
		}
		
		public bool IsOwnedBy( LordInfo lord )
		{
			return Lord != null && Lord.UserID == lord.UserID;
		}
		
		public bool IsOwnedByGuildMember( Player user )
		{
			return Lord != null && Lord.GuildInfo != null && user != null && user.GuildInfo != null && Lord.GuildInfo.GuildID == user.GuildInfo.GuildID;
		}
		
		public bool IsOwnedByGuildMember( LordInfo lord )
		{
			return Lord != null && Lord.GuildInfo != null && lord != null && lord.GuildInfo != null && Lord.GuildInfo.GuildID == lord.GuildInfo.GuildID;
		}
		
		public bool IsOwnedByOtherFaction( Player user )
		{
			// True for any lord whose faction differs from the user's, whatever the lord's guild.
			return Lord != null && Lord.Faction != user.Faction;
		}

		public bool IsOpenForMarch( Player user )
		{
			bool result = false;
			// Cities are open only to their owner and land only while unowned. Every other type
			// returns false.
			switch( Type ) {
			case MapCell.MAP_CELL_TYPE_CITY:
				result = IsOwnedBy( user );
				break;
			case MapCell.MAP_CELL_TYPE_LAND:
				result = !HasOwner;
				break;
			}
			return result;
		}

		public bool IsEnemyArmy( LordInfo lord )
		{
			// The cell must be held by someone who is neither this lord nor in the lord's guild.
			// For non-land cells only resource tiles count, and not when the continent's details
			// set NoCollisionOnResource.
			bool result = HasOwner && !IsOwnedBy( lord ) && !IsOwnedByGuildMember( lord );
			if( result && Type != MAP_CELL_TYPE_LAND ) {
				result = IsResource;
				if( result ) {
					Continent continent = Continent;
					if( continent != null && continent.Details != null && continent.Details.NoCollisionOnResource ) 
						result = false;
				}
			}
			return result;
		}

		public bool IsOpenForTeleport(CityBase city) {
			bool result = Type == MAP_CELL_TYPE_LAND && !HasOwner;
			// Unowned land qualifies. Outside tutorial continents, a cell in the temple area also
			// requires the city hall level to reach GameSettings2.Current.MaxTutorialSteps.
			if( result && !Continent.IsTutorial && IsInsideTempleArea ) {
				result = city.CityHall.Level >= GameSettings2.Current.MaxTutorialSteps;
			}
			return result;
		}
		
		public override string ToString()
		{
			return String.Format("{0} Level {1} ({2}, {3})", Info.Name , Level , X , Y );
		}

		public bool Contains( Vector2 point ) {
			bool result = false;
			// After the box test, the shape mask is indexed by the offset from the tile origin. A
			// null mask means the whole box counts.
			if( BoundingBox.Contains( point ) ) {
				BitGrid shape = Info.ShapeMask;
				result = shape == null || shape[ ( int ) ( point.x - X ) , ( int ) ( point.y - Y ) ];
			}
			return result;
		}
		
		public bool TouchContains( Vector2 point ) {
			// Grows the box by Rank, half of it on the low side with integer division. Rank 3
			// extends one unit left and up and two right and down.
			Rectangle touchBbox = BoundingBox;
			touchBbox.X -= Info.Rank / 2;
			touchBbox.Y -= Info.Rank / 2;
			touchBbox.Width += Info.Rank;
			touchBbox.Height += Info.Rank;
			
			bool result = false;
			if( touchBbox.Contains( point ) ) {
				BitGrid shape = Info.ShapeMask;
				result = shape == null || shape[ ( int ) ( point.x - X ) , ( int ) ( point.y - Y ) ];
			}
			return result;
		}
		
		#endregion

		public override object Clone()
		{
			// Lord, Loot and Gift get their own copies through CloneValue. Resource and Army keep
			// whatever base.Clone produced.
			MapCell result = ( MapCell ) base.Clone();
			result.Lord = ResourceHelper.CloneValue<LordInfo>( Lord );
			result.Loot = ResourceHelper.CloneValue<ResourceLoot>( Loot );
			result.Gift = ResourceHelper.CloneValue<MapCellGiftInfo>( Gift );
			return result;
		}
	}
}
