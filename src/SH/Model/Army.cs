using System;
using System.Collections.Generic;
using UnityEngine;
using Mineria.Data;
using System.Linq;

namespace SH.Model
{
	/// <summary>
	/// Army.
	/// </summary>
	public class Army : ObservableEntity, ITimestampBasedCacheItem, IAssignable
	{
		/// <summary>
		/// An army is being station in a cell
		/// </summary>
		public const  int ARMY_STATE_STATION = 0;

		/// <summary>
		/// An army is attacking another location
		/// </summary>
		public const int ARMY_STATE_ATTACK = 1;

		/// <summary>
		/// an army is marching to another location
		/// </summary>
		public const int ARMY_STATE_MARCH = 2;

		/// <summary>
		/// an army is disbanded and troops are resting
		/// </summary>
		public const  int ARMY_STATE_DISMISSED = 3;

		/// <summary>
		/// an army is being recalled
		/// </summary>
		public const int ARMY_STATE_RETURN = 4;
		/// <summary>
		/// an army is in spy mode
		/// </summary>
		public const int ARMY_STATE_SPY = 5;
		/// <summary>
		/// an army is in still attacking
		/// </summary>
		public const int ARMY_STATE_ATTACKING = 6;

		/// <summary>
		/// Automatically harvests for troops that don't have an assigned source location
		/// </summary>
		public const int ARMY_FLAG_AUTO_HARVEST = 0x0001;

		#region army war god generated names
		/// <summary>
		/// These letters are used only by GetRandomName.
		/// </summary>
		private static char[] _aWarGodParts = new char[]{
			'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V'
			, 'W', 'X', 'Y', 'Z' };
		#endregion


		[StringKey( "ID" )]
		public string		ArmyID;
		[StringKey( "A" )]
		public string		Name;

		[Singleton]
		private int			_iState;
		private Troop[]		_rgTroop;
		[Singleton]
		private MapCell		_source;
		[Singleton]
		private MapCell		_target;
		[Singleton]
		private DateTime	_dtDOB;
		[Singleton]
		private DateTime	_dtOperationReady;
		[Singleton]
		private LordInfo	_dLord;
		[Singleton]
		private long		_lCrystal;
		[Singleton]
		private long		_lMithril;
		[Singleton]
		private long		_lGold;
		[Singleton]
		private bool		_bRead;
		[Singleton]
		private WayPoint[]	_rgWaypoints;
		[Singleton]
		private int			_iSpeedUpCount;
		[Singleton]
		private int			_rgFlags;
		[Singleton]
		private Troop		_hero;
		[Singleton]
		private long		_lGem;
		[Singleton]
		private bool		_bShowLoadingProgress;
		[Singleton]
		private bool		_bHarvestReady;
		[Singleton]
		private bool		_bSelected;

		/// <summary>
		/// Gets the continent of the army.
		/// </summary>
		/// <value>The continent.</value>
		[Singleton]
		public Continent	Continent
		{
			get { return WorldMap.Current.GetContinentById( ArmyID ); }
		}

		[StringKey( "B" )]
		public int			State
		{
			get { return _iState; }
			set { _SetProperty( ref _iState, value ); }
		}

		[StringKey( "C" )]
		public Troop[]		Troops
		{
			get { return _rgTroop; }
			set { _rgTroop = value; }
		}

		[StringKey( "D" )]
		public MapCell		Source
		{
			get { return _source; }
			set { _SetProperty( ref _source, value ); }
		}
		[StringKey( "E" )]
		public MapCell		Target
		{
			get { return _target; }
			set { _SetProperty( ref _target, value ); }
		}
		[StringKey( "F" )]
		public DateTime		DOB
		{
			get { return _dtDOB; }
			set { _SetProperty( ref _dtDOB, value ); }
		}
		[StringKey( "G" )]
		public DateTime		OperationReady
		{
			get { return _dtOperationReady; }
			set { _SetProperty( ref _dtOperationReady, value ); }
		}
		[StringKey( "H" )]
		public DateTime		LastUpdate;
		[StringKey( "I" )]
		public LordInfo		Lord
		{
			get { return _dLord; }
			set { _SetProperty( ref _dLord, value ); }
		}

		[StringKey( "J" )]
		public Point		Affected;
		[StringKey( "K" )]
		public long			Crystal
		{
			get { return _lCrystal; }
			set { _SetProperty( ref _lCrystal, value ); }
		}
		[StringKey( "L" )]
		public long			Mithril
		{
			get { return _lMithril; }
			set { _SetProperty( ref _lMithril, value ); }
		}
		[StringKey( "M" )]
		public long			Gold
		{
			get { return _lGold; }
			set { _SetProperty( ref _lGold, value ); }
		}

		[StringKey( "N" )]
		public bool			IsRead
		{
			get { return _bRead; }			// the user has seen this item
			set { _SetProperty( ref  _bRead, value ); }
		}

		/// <summary>
		/// Gets the age of the army in real seconds
		/// </summary>
		/// <value>The elapsed time.</value>
		[Singleton]
		public float		ElapsedTime
		{ 
			// The result is clamped at zero so that a DOB later than server time does not give a
			// negative age.
			get { return (float)Math.Max( 0, (ServerClock.GetServerNow() - DOB).TotalSeconds ); }
		}

		/// <summary>
		/// Gets the remaining time until operation is complete
		/// </summary>
		/// <value>The remaining time.</value>
		[Singleton]
		public float		RemainingTime
		{
			// This is zero once OperationReady has passed, and IsMarching depends on that.
			get { return (float)Math.Max( 0, (OperationReady - ServerClock.GetServerNow()).TotalSeconds ); }
		}

		/// <summary>
		/// Gets the whole amount of time for an operation
		/// </summary>
		/// <value>The whole time.</value>
		[Singleton]
		public float		TotalTime
		{
			get { return (float)Math.Max( 0, (OperationReady - DOB).TotalSeconds ); }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="SH.Model.Army"/> is marching or stationary.
		/// </summary>
		/// <value><c>true</c> if is marching; otherwise, <c>false</c>.</value>
		[Singleton]
		public bool			IsMarching
		{
			get { return RemainingTime > 0; }
		}
		[StringKey( "O" )]
		public WayPoint[]	WayPoints
		{
			get { return _rgWaypoints; }
			set { _SetProperty( ref _rgWaypoints, value ); }
		}
		[StringKey( "P" )]
		public int			SpeedUpCount
		{
			get { return _iSpeedUpCount; }
			set { _SetProperty( ref _iSpeedUpCount, value ); }
		}

		[StringKey( "Q" )]
		public int			Flag						// Army behaviors
		{
			get { return _rgFlags; }
			set { _SetProperty( ref _rgFlags, value ); }
		}
		[StringKey( "R" )]
		public Troop		Hero
		{
			get { return _hero; }
			set { _SetProperty( ref _hero, value ); }
		}
		[StringKey( "S" )]
		public long			Gem
		{
			get { return _lGem; }
			set { _SetProperty( ref _lGem, value ); }
		}

		/// <summary>
		/// Gets the item ID.
		/// </summary>
		/// <value>The item ID.</value>
		public string ItemID
		{
			get { return ArmyID; }
		}

		/// <summary>
		/// Gets the timestamp.
		/// </summary>
		/// <value>The timestamp.</value>
		public DateTime Timestamp
		{
			get { return LastUpdate; }
		}

		/// <summary>
		/// Assign the specified army.
		/// </summary>
		/// <param name="a">Source.</param>
		public void Assign( object a )
		{
			Army _army = a as Army;
			if( _army == null || ArmyID != _army.ArmyID )
				return;
			
			BeginUpdate();
			{
				IsRead = _army.IsRead;
				SpeedUpCount = _army.SpeedUpCount;
				Name = _army.Name;
				State = _army.State;
				Troops = _army.Troops;
				Hero = _army.Hero;
				Source = _army.Source;
				Target = _army.Target;
				DOB = _army.DOB;
				OperationReady = _army.OperationReady;
				LastUpdate = _army.LastUpdate;
				Lord = _army.Lord;
				Crystal = _army.Crystal;
				Mithril = _army.Mithril;
				Gold = _army.Gold;
				Gem = _army.Gem;
				WayPoints = _army.WayPoints;
			}
			EndUpdate();
		}

		/// <summary>
		/// Compares the by last update.
		/// </summary>
		/// <returns>The by last update.</returns>
		/// <param name="a">The alpha component.</param>
		/// <param name="b">The blue component.</param>
		public static int CompareByLastUpdate( Army a, Army b )
		{
			return b.LastUpdate.CompareTo( a.LastUpdate );
		}
		/// <summary>
		/// Compares the by army ready operation time.
		/// </summary>
		/// <returns>The by operation ready.</returns>
		/// <param name="a">The alpha component.</param>
		/// <param name="b">The blue component.</param>
		public static int CompareByOperationReady( Army a, Army b )
		{
			return b.OperationReady.CompareTo( a.OperationReady );
		}

		public static int CompareByName( Army a, Army b )
		{
			return a.Name.CompareTo( b.Name );
		}
		/// <summary>
		/// Gets the name of the with owner.
		/// </summary>
		/// <value>The name of the with owner.</value>
		[Singleton]
		public string NameWithOwner
		{
			get 
			{ 
				// With no Lord the army is named as NPC-owned.
				if( Lord == null )
					return string.Format( "{0}-{1}", Localization.Get( "npc" ), Name );
				return string.Format( "{0}-{1}", string.Format( Localization.Get( "lordo" ), Lord.Name ), Name ); 
			}
		}

		/// <summary>
		/// Marks as read.
		/// </summary>
		public void MarkAsRead()
		{
			if( IsRead == false )
			{
				IsRead = true;
				// The server is told only when the flag actually changes, so repeated calls send a
				// single request.
				new QuestRequest().WithRequest( new TroopTransferRequest()
					{
						TargetName = ArmyID,
					} );
			}
		}

		/// <summary>
		/// Gets the next way point.
		/// </summary>
		/// <value>The next way point.</value>
		[Singleton]
		public WayPoint NextWayPoint
		{
			get
			{
				WayPoint _first = null;
				if( WayPoints != null )
				{
					DateTime _now = ServerClock.GetServerNow();
					// The loop starts at 1 because the first waypoint is the start point. The
					// result is null when no later waypoint is still in the future.
					for( int i = 1; i < WayPoints.Length; i++ )
					{
						if( _now < WayPoints[i].Time )
						{
							_first = WayPoints[i];
							break;
						}
					}
				}
				return _first;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="SH.Model.Army"/> show loading progress.
		/// </summary>
		/// <value><c>true</c> if show loading progress; otherwise, <c>false</c>.</value>
		[Singleton]
		public bool				ShowLoadingProgress
		{
			get { return _bShowLoadingProgress; }
			set { _SetProperty( ref _bShowLoadingProgress, value ); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is harvest ready.
		/// </summary>
		/// <value><c>true</c> if this instance is harvest ready; otherwise, <c>false</c>.</value>
		[Singleton]
		public bool				IsHarvestReady
		{
			get { return _bHarvestReady; }
			set { _SetProperty( ref _bHarvestReady, value ); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is selected.
		/// </summary>
		/// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
		[Singleton]
		public bool				IsSelected
		{
			get { return _bSelected; }
			set { _SetProperty( ref _bSelected, value ); }
		}

		public enum SpyStatus: int
		{
			None = 0,
			Approaching,
			Spying,
			Returning,
		}

		/// <summary>
		/// Gets the state of the spy.
		/// </summary>
		/// <value>The state of the spy.</value>
		[Singleton]
		public SpyStatus	SpyState
		{
			get
			{
				SpyStatus		_spyState;
				if( State == ARMY_STATE_SPY )
				{
					// The retry setting is subtracted from the total time and the rest is split in
					// half, the first half being the approach and the second half the return. For
					// example, with a total of 100 s and a setting of 20, the army approaches
					// until it has been out 40 s, returns during the last 40 s, and spies in
					// between.
					if( ElapsedTime < (TotalTime - GameSettings2.Current.MaxRetryAttempts)/2 )
						_spyState = SpyStatus.Approaching;
					else if( RemainingTime < (TotalTime - GameSettings2.Current.MaxRetryAttempts)/2 )
						_spyState = SpyStatus.Returning;
					else
						_spyState = SpyStatus.Spying;
				}
				else
					_spyState = SpyStatus.None;
				return _spyState;
			}
		}
		/// <summary>
		/// Gets the state string.
		/// </summary>
		/// <value>The state string.</value>
		[Singleton]
		public string		StateString
		{
			get 
			{ 
				string	_result = "string.warrior.state.unknown";
				switch( State )
				{
				default: break;
				case ARMY_STATE_STATION:
					_result = "string.warrior.state.station";
					break;
				case ARMY_STATE_ATTACK:
					_result = "string.warrior.state.attack";
					break;
				case ARMY_STATE_MARCH:
					_result = "string.warrior.state.march";
					break;
				case ARMY_STATE_DISMISSED:
					_result = "string.warrior.state.dismissed";
					break;
				case ARMY_STATE_RETURN:
					_result = "string.warrior.state.return";
					break;
				case ARMY_STATE_SPY:
					// The localization key ends with the SpyStatus name, for example
					// "spystate.Approaching".
					_result = "string.warrior.state.spystate." + SpyState.ToString();
					break;
				case ARMY_STATE_ATTACKING:
					_result = "string.warrior.state.attacking";
					break;
				}
				return _result;
			}
		}

		/// <summary>
		/// Gets the army icon.
		/// </summary>
		/// <value>The army icon.</value>
		[Singleton]
		public string ArmyIcon
		{
			get
			{
				string _result = "god_douyin";
				UnitData _troop = Troop.GetLeadingTroop( Troops );

				if( _troop != null )
					_result = _troop.visual.IconName;

				if( Hero != null )
				{
					_troop = Player.Current.GetTile( Hero.Type, Hero.Level );
					if( _troop != null )
						_result = _troop.visual.IconName;
				}
				if( !IsMarching )
				{	// army not moving
					if( IsCamping )
						_result = "God_bei";
					else if( Target != null && Target.Type == 8 )
						_result = Target.Info.IconKey;
				}
				return _result;
			}
		}

		/// <summary>
		/// Gets the selection map point.
		/// </summary>
		/// <value>The selection map point.</value>
		[Singleton]
		public MapPoint		SelectionMapPoint
		{
			get 
			{ 
				MapPoint _vResult = _GetScaledMapPoint( false );
				if( IsMarching )
					_vResult = _GetScaledMapPoint( true );
				else
				{
					switch( State )
					{
					case ARMY_STATE_ATTACK:
						_vResult = Source.CenterMapPoint;
						break;
					case ARMY_STATE_RETURN:
						_vResult = Target.CenterMapPoint;
						break;
					}
				}
				// Half a cell is added so the selection sits at the cell's centre instead of its
				// corner.
				_vResult.X += .5F;
				_vResult.Y += .5F;
				return _vResult;
			}
		}

		/// <summary>
		/// Gets the current map point.
		/// </summary>
		/// <value>The current map point.</value>
		[Singleton]
		public MapPoint		CurrentMapPoint
		{
			get { return _GetScaledMapPoint( false ); }
		}

		/// <summary>
		/// Gets the current display map point.
		/// </summary>
		/// <value>The current display map point.</value>
		[Singleton]
		public MapPoint		CurrentDisplayMapPoint
		{
			get { return _GetScaledMapPoint( true ); }
		}

		/// <summary>
		/// Gets the source display location.
		/// </summary>
		/// <value>The source display location.</value>
		[Singleton]
		public Vector2		SourceDisplayLocation
		{
			get
			{
				Vector2 _vPosition = Source.Continent.ToWorldPosition( _GetScaledLocation( Source.Continent, (Vector2)(PointF)Source.Location, true ) );
				// While marching, the route's first waypoint is used in place of the computed
				// source position.
				if( IsMarching && WayPoints != null && WayPoints.Length > 0 )
					_vPosition = WayPoints[0].Position;
				return _vPosition;
			}
		}

		/// <summary>
		/// Gets the target display location.
		/// </summary>
		/// <value>The target display location.</value>
		[Singleton]
		public Vector2		TargetDisplayLocation
		{
			get { return Target.Continent.ToWorldPosition( _GetScaledLocation( Target.Continent, (Vector2)(PointF)Target.Location, true ) ); }
		}

		/// <summary>
		/// Gets the current location.
		/// </summary>
		/// <value>The current location.</value>
		[Singleton]
		public Vector2		CurrentLocation
		{
			get { return _GetFinalLocation( false ); }
		}

		/// <summary>
		/// Gets the display location.
		/// </summary>
		/// <value>The display location.</value>
		[Singleton]
		public Vector2		CurrentDisplayLocation
		{
			get { return _GetFinalLocation( true ); }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="SH.Model.Army"/> camping.
		/// </summary>
		/// <value><c>true</c> if is camping; otherwise, <c>false</c>.</value>
		[Singleton]
		public bool		IsCamping
		{
			get { return State == ARMY_STATE_STATION && Target != null && Target.IsResource; }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="SH.Model.Army"/> dismissed.
		/// </summary>
		/// <value><c>true</c> if dismissed; otherwise, <c>false</c>.</value>
		[Singleton]
		public bool		IsDismissed
		{
			get { return State == ARMY_STATE_DISMISSED; }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="SH.Model.Army"/> is spy.
		/// </summary>
		/// <value><c>true</c> if is spy; otherwise, <c>false</c>.</value>
		[Singleton]
		public bool		IsSpy
		{
			get
			{
				bool	_bIsSpy = State == ARMY_STATE_SPY;
				// A dismissed army also counts as a spy when it holds a troop of type 9.
				if( !_bIsSpy && State == ARMY_STATE_DISMISSED && Troops != null )
				{
					for( int i = 0; i < Troops.Length; ++i )
						if( Troops[i].Type == 9 )
						{
							_bIsSpy = true;
							break;
						}
				}
				return _bIsSpy;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="SH.Model.Army"/> is inside temple.
		/// </summary>
		/// <value><c>true</c> if is inside temple; otherwise, <c>false</c>.</value>
		[Singleton]
		public bool		IsInsideTemple
		{
			get { return !IsMarching && CurrentMapPoint.mapService.IsNearAreaCenter( Mathf.RoundToInt( CurrentMapPoint.X ), Mathf.RoundToInt( CurrentMapPoint.Y ) ); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is ready for march.
		/// </summary>
		/// <value><c>true</c> if this instance is ready for march; otherwise, <c>false</c>.</value>
		[Singleton]
		public bool		IsReadyForMarch
		{
			get
			{
				bool		_result = false;

				switch( State )
				{
				case ARMY_STATE_STATION:
				case ARMY_STATE_ATTACK:
				case ARMY_STATE_MARCH:
				case ARMY_STATE_RETURN:
					_result = true;
					break;
				case ARMY_STATE_DISMISSED:
				case ARMY_STATE_SPY:
				case ARMY_STATE_ATTACKING:
					_result = false;
					break;
				}
				return _result;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is ready for speed up.
		/// </summary>
		/// <value><c>true</c> if this instance is ready for speed up; otherwise, <c>false</c>.</value>
		[Singleton]
		public bool		IsReadyForSpeedUp
		{
			get 
			{ 
				bool		_isTrue = false;
				switch( State )
				{
				case ARMY_STATE_ATTACK:
				case ARMY_STATE_MARCH:
				case ARMY_STATE_RETURN:
					_isTrue = true;
					break;
				} 
				return _isTrue; 
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance show attack animation on temple.
		/// </summary>
		/// <value><c>true</c> if this instance is in attack state; otherwise, <c>false</c>.</value>
		[Singleton]
		public bool		ShowAttackAnimOnTemple
		{
			get
			{
				bool		_bAttacking = false;
				// The animation is shown only within a set number of seconds after OperationReady,
				// and only on a type-8 cell that is not held by this army's guild.
				if( (ServerClock.GetServerNow() - OperationReady).TotalSeconds < GameSettings2.Current.MaxPinnedItems )
				{
					MapPoint _mp = CurrentMapPoint;
					MapCell _target = ContinentManager.Instance.GetMapCell( _mp.mapService, (Vector2)(PointF)_mp );
					_bAttacking = _target != null && _target.Type == 8 && _target.IsOwnedByGuildMember( Lord ) == false;
				}
				return _bAttacking;
			}
		}
		/// <summary>
		/// Gets a value indicating whether this instance show attack animation on land.
		/// </summary>
		/// <value><c>true</c> if this instance is in attack state; otherwise, <c>false</c>.</value>
		[Singleton]
		public bool		ShowAttackAnimOnLand
		{
			get
			{
				bool		_bShow = false;
				if( !IsMarching && State == ARMY_STATE_MARCH )
				{
					MapPoint _mp = CurrentMapPoint;
					MapCell _target = ContinentManager.Instance.GetMapCell( _mp.mapService, (Vector2)(PointF)_mp );
					_bShow = _target != null && _target.IsEnemyArmy( Lord );
				}
				return _bShow;
			}
		}

		/// <summary>
		/// Gets the total unit count.
		/// </summary>
		/// <value>The total unit count.</value>
		[Singleton]
		public long	TotalUnitCount
		{
			get { return Troop.CalculateUnitCount( Troops ); }
		}
		/// <summary>
		///  Gets a value indicating whether this cell cross continents.
		/// </summary>
		/// <value><c>true</c> if source and target are on different continents; otherwise, <c>false</c>.</value>
		[Singleton]
		public bool		IsCrossContinents
		{
			get { return Source != null && Target != null && Source.Continent.Id !=  Target.Continent.Id; }
		}

		/// <summary>
		/// Gets the affected continents, which normally will include only the current continent, but if looking
		/// for appointment conflicts, this will include continents that the army might cross
		/// </summary>
		/// <value>The affected continents.</value>
		[Singleton]
		public HashSet<Continent> AffectedContinents
		{
			get
			{
				HashSet<Continent> _result = new HashSet<Continent>();
				_result.Add( Continent );
				if( Source != null )
					_result.Add( Source.Continent );
				if( Target != null )
					_result.Add( Target.Continent );
				// if army is crossing continents, go through checking which continent it crosses
				if( IsCrossContinents )
					foreach( Continent _continent in WorldMap.Current.Continents )
						if( IsCrossContinent( _continent ) )
							_result.Add( _continent );
				return _result;
			}
		}

		/// <summary>
		/// Gets the troops with hero.
		/// </summary>
		/// <returns>The troops with hero.</returns>
		public Troop[] GetTroopsWithHero()
		{
			if( Hero == null )
				return Troops;

			// The hero is placed first, and Troops must not be null when a hero is present.
			Troop[] _result = new Troop[Troops.Length + 1];
			_result[0] = Hero;
			Array.Copy( Troops, 0, _result, 1, Troops.Length );
			return _result;
		}

		/// <summary>
		/// Determines whether this instance is cross continent.
		/// </summary>
		/// <returns><c>true</c> if this instance is cross continent; otherwise, <c>false</c>.</returns>
		public bool IsCrossContinent( Continent continent )
		{
			var boundingBox = continent.BoundingBox;
			var march = new SegmentF( (PointF)Source.MapLocation, (PointF)Target.MapLocation );
			return !( boundingBox.GetIntersectSegment( march ) == null );
 		}

		/// <summary>
		/// Determines whether the army is owned by the a_player.
		/// </summary>
		/// <returns><c>true</c> if this instance is own by the specified a_player; otherwise, <c>false</c>.</returns>
		/// <param name="a_player">The player.</param>
		public bool IsOwnedBy( Player a_player )
		{
			// a_player must not be null, because its Id is read without a check.
			return Lord != null && Lord.UserID == a_player.Id;
		}

		/// <summary>
		/// Determines whether this instance is own by the specified lord info.
		/// </summary>
		/// <returns><c>true</c> if this instance is own by the specified lord info; otherwise, <c>false</c>.</returns>
		/// <param name="lordInfo">Lord info.</param>
		public bool IsOwnedBy( LordInfo lordInfo )
		{
			return Lord != null && lordInfo != null && Lord.UserID == lordInfo.UserID;
		}
		/// <summary>
		/// Determines whether the army is owned by a guild member.
		/// </summary>
		/// <returns><c>true</c> if this instance is own by the specified a_player; otherwise, <c>false</c>.</returns>
		/// <param name="a_player">The player.</param>
		public bool IsOwnedByGuildMember( Player a_player )
		{
			return Lord != null && Lord.GuildInfo != null && a_player.CurrentGuild != null && Lord.GuildInfo.GuildID == a_player.CurrentGuild.Id;
		}
		/// <summary>
		/// Determines whether this instance is targeting the specified city.
		/// </summary>
		/// <returns><c>true</c> if this instance is targeting the specified city; otherwise, <c>false</c>.</returns>
		/// <param name="a_player">The player.</param>
		public bool IsTargeting( Player a_player )
		{
			bool		 _bResult = false;
			if( !IsOwnedBy( a_player ) && Target != null )	// moving to somewhere not mine
				_bResult = Target.Lord != null && Target.Lord.UserID == a_player.Id;
			return _bResult;
		}

		public bool IsRetreat( Player a_player )
		{
			bool			_result = false;
			if( IsOwnedBy( a_player ) && a_player.MainCity != null && Target != null )
			{
				MapPoint	_target = Target.CenterMapPoint;
				MapPoint	_mainCity = a_player.MainCity.MapPoint;
				_result = _target.X == _mainCity.X && _target.Y == _mainCity.Y && _target.mapService.Id == _mainCity.mapService.Id;
			}
			return _result;
		}
		/// <summary>
		/// Calculate army power.
		/// </summary>
		/// <param name="config">Config.</param>
		public long CalculatePower( ITileProvider config )
		{
			long	_lResult = 0;

			foreach( Troop _troop in Troops )
			{
				UnitData _config = config.GetTile( _troop.Type, 0 );
				// Power is the sum of each troop's level-0 health multiplied by its amount.
				_lResult += _config.health * _troop.Amount;
			}

			return _lResult;
		}

		/// <summary>
		/// Gets the load carrying capacity of army
		/// </summary>
		/// <returns>The army resource load.</returns>
		/// <param name="config">Config.</param>
		public long	GetArmyResourceLoad( ITileProvider config )
		{
			return Troop.CalculateResourceLoad( Troops, config );
		}

		public long	GetArmyGoldLoad( ITileProvider config )
		{
			return Troop.CalculateGoldLoad( Troops, config );
		}

		public long	GetArmyGemLoad( ITileProvider config )
		{
			// The gem load is the gold load scaled by the SpawnDensity setting and truncated to a
			// long.
			return (long)(GetArmyGoldLoad( config ) * GameSettings2.Current.SpawnDensity );
		}


		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="SH.Model.Army"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="SH.Model.Army"/>.</returns>
		public override string ToString ()
		{
			MapPoint map = CurrentDisplayMapPoint;
			return string.Format ("[Army: {0}-{1} at {2}, {3} going from {4} to {5}]", new object[] { Name, StateString, map.X, map.Y, Source, Target });
		}

		#region Private helpers
		/// <summary>
		/// Gets the final position which scaled by the size of the cell, it is essentially centered around the lord's city
		/// </summary>
		/// <returns>The map point.</returns>
		/// <param name="display">If set to <c>true</c>, use source position adjusted by display-scaled continent.</param>
		private MapPoint _GetScaledMapPoint( bool display )
		{
			Vector2 _vSrcLocation = _GetScaledLocation( Source.Continent, (Vector2)(PointF)Source.Location, display );
			Vector2 _vDstLocation = _GetScaledLocation( Target.Continent, (Vector2)(PointF)Target.Location, display );

			MapPoint _result = new MapPoint();
			_result.mapService = Source.Continent;
			_result.X = _vSrcLocation.x;
			_result.Y = _vSrcLocation.y;

			// When RemainingTime is greater than TotalTime, which happens when DOB is later than
			// server time, the army stays at its source.
			if( RemainingTime <= TotalTime )
			{
				if( IsMarching )
				{
					Vector2 _vLocation = _GetFinalLocation( display );
					_result.mapService = WorldMap.Current.GetContinentAt( (int)_vLocation.x, (int)_vLocation.y );
					_vLocation = _result.mapService.ToLocalPosition( _vLocation );
					_result.X = _vLocation.x;
					_result.Y = _vLocation.y;
				}
				else if( !IsSpy )
				{
					_result.mapService = Target.Continent;
					_result.X = _vDstLocation.x;
					_result.Y = _vDstLocation.y;
				}
			}
			return _result;
		}

		/// <summary>
		/// Gets the final position on the world coordinate, uses march and estimation to determine what it is now
		/// </summary>
		/// <returns>The this way.</returns>
		private Vector2 _GetFinalLocation( bool display )
		{
			Vector2 _vSrcLocation = Source.Continent.ToWorldPosition( _GetScaledLocation( Source.Continent, (Vector2)(PointF)Source.Location, display ) );
			Vector2 _vDstLocation = Target.Continent.ToWorldPosition( _GetScaledLocation( Target.Continent, (Vector2)(PointF)Target.Location, display ) );

			Vector2			_position = _vSrcLocation;
			if( RemainingTime <= TotalTime )
			{
				if( IsMarching )
				{
					//	find where the current location is by comparing current timestamp
					//	to the map estimation
					DateTime			_now = ServerClock.GetServerNow();
					if( WayPoints != null && WayPoints.Length > 1 )
					{
						for( int i = 1; i < WayPoints.Length; i++ )
						{
							if( WayPoints[i].Time >= _now )
							{
								//	interpolate current position with the actual waypoints instead of estimation
								_position = Vector2.Lerp( WayPoints[i-1].Position, WayPoints[i].Position, (float)(( _now - WayPoints[i-1].Time ).TotalSeconds / ( WayPoints[i].Time - WayPoints[i-1].Time ).TotalSeconds) );
								break;
							}
							_position = WayPoints[i].Position;
						}
					}
					else	// fallback, in case we don't have waypoints for some reason
						_position = Vector2.Lerp( _vDstLocation, _vSrcLocation, RemainingTime / TotalTime );
				}
				else if( !IsSpy )						// arrived
					_position = _vDstLocation;
			}
			return _position;
		}

		/// <summary>
		/// Gets the scaled location.
		/// </summary>
		/// <returns>The scaled location.</returns>
		/// <param name="continent"></param>
		/// <param name="raw_location"></param>
		/// <param name="display"></param>
		private Vector2 _GetScaledLocation( Continent continent, Vector2 raw_location, bool display )
		{
			Vector2		_result;
			if( display )
				_result = GetAdjustedPosition( continent, raw_location );
			else
				_result = raw_location;			// We don't want to apply anything on game/Model location
			return _result;
		}

		/// <summary>
		/// Gets the adjusted position, since a cell could have different sizes, we need to get actual position based on the cell size
		/// </summary>
		/// <returns>The adjusted position.</returns>
		/// <param name="continent">Continent.</param>
		/// <param name="raw">A position on the map, used on model (server) coordinates</param>
		public static Vector2 GetAdjustedPosition( Continent continent, Vector2 raw )
		{
			Vector2			_result = raw;
			if( continent.IsNearAreaCenter( (int)raw.x, (int)raw.y ) )
			{
				// Near an area centre the raw point snaps to the centre of its section's cell,
				// shifted back half a cell to match the offset used for selection.
				Point _pt = continent.GetCellRectAt( (int)(raw.x / continent.SectionWidth), (int)(raw.y / continent.SectionHeight) ).Center;
				_result = new Vector2( _pt.X - .5F, _pt.Y - .5F );
			}
			return _result;
		}
		#endregion

		#region Debug utils
		public static string GetRandomName()
		{
			return string.Format( "{0}{1}", _aWarGodParts[UnityEngine.Random.Range( 0, _aWarGodParts.Length )], UnityEngine.Random.Range( 1, 10 ) );
		}
		#endregion
	}
}
