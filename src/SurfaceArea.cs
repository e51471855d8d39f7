/// <summary>
/// Declares the contracts that battle, map and network code meet through: records, stream writers,
/// army units, path routes and finders, the battle context and the unit collection that runs a
/// battle, plus the ServerError codes and a few small value types. Apart from two structs, nothing
/// here holds state, and the only code is default interface members, most of which forward one
/// method to another so an implementer may supply either name. Some defaults call each other in a
/// ring, as in IPathRoute, so every ring needs at least one member implemented or a call never
/// returns. IBattleContext ties the parts together: it exposes the IUnitCollection engine and the
/// attacker and defender IPathRoute grids, and it starts path searches whose results reach an
/// IMovementListener.
/// </summary>
internal interface IRecordFactory
{
	IRecord GetRecord ();
}
internal interface IRefreshable
{
	void Refresh ();
}
internal interface IRecord
{
	bool IsReady ();
	object GetValue ();
	void Reset ();
}
public interface IStreamWriter
{
	void Write (byte[] data);
	void Write (long value);
	void WriteBlock (byte[] data);
	void Write (byte[] data, int offset, int count);
}
/// <summary>
/// Because it extends INotifyPropertyChanged, listeners can watch these properties through the
/// standard PropertyChanged event as well as through Subscribe.
/// </summary>
public interface IArmyUnit : System.ComponentModel.INotifyPropertyChanged, IPositionable
{
	string UnitName { get; }
	int UnitType { get; }
	int UnitLevel { get; }
	int UnitAmount { get; }
	int AliveUnitAmount { get; }
	OwnerKind OwnerType { get; }
	PrefabEntry ArmyViewInfo { get; }
	UnitStats ArmyUnitInfo { get; }
	bool IsInvincible { get; }
	bool IsUpgrading { get; }
	bool HasStationedUnits { get; }
	bool IsSelected { get; set; }
	bool IsShielded { get; }
	Mineria.Data.Fix64 Health { get; }
	long Capacity { get; }
	float Honor { get; }
	bool ShowArmyCampOnIdle { get; }
	bool ShowLoadingCircle { get; }
	LootRecord BuildingData { get; }
	Emblem GuildCoA { get; }
	IArmyUnit Opponent { get; }
	UnitAction Action { get; }
	IPositionable Target { get; }
	float ArrivalTime { get; }

	/// <summary>
	/// Handlers receive the unit together with an IPendingAttack, and Unsubscribe takes the same
	/// delegate that was passed to Subscribe.
	/// </summary>
	void Subscribe (UnitEventHandler handler);
	void Unsubscribe (UnitEventHandler handler);
	void ApplyDamage (Mineria.Data.Fix64 amount, int source);
	/// <summary>
	/// The default passes the same amount and source on to ApplyDamage, so both names reach one
	/// piece of code unless an implementer overrides TakeDamage.
	/// </summary>
	void TakeDamage (Mineria.Data.Fix64 amount, int source) => ApplyDamage (amount, source);
	/// <summary>
	/// The view reached ArrivalTime's position; units that walk their own path move on.
	/// </summary>
	void OnArrive () { }
}
public interface IMovementListener
{
	/// <summary>
	/// The path arrives as a list of Fix64Point values along with the time it belongs to;
	/// IBattleContext hands found paths to this listener.
	/// </summary>
	void NotifyPath (object sender, long time, System.Collections.Generic.List<Mineria.Data.Fix64Point> path);
}
public enum ServerError
{
	/// <summary>
	/// Only the first two names have explicit negative values; ERROR_UNKNOWN follows -1 and is
	/// therefore 0.
	/// </summary>
	ERROR_NO_PERMISSION = -2,
	ERROR_TIME_OUT_OF_SYNC = -1,
	/// <summary>
	/// Each later name counts up by one, so ERROR_LOGIN_INVALID_VERSION is 1 and
	/// ERROR_FACTION_WAR_TECHNOLOGY is 162. Inserting a name anywhere in this run shifts every
	/// value after it, and integer codes would then map to different names.
	/// </summary>
	ERROR_UNKNOWN,
	ERROR_LOGIN_INVALID_VERSION,
	ERROR_USER_CANNOT_CREATE,
	ERROR_USER_CANNOT_LOGIN,
	ERROR_SERVER_MAINTENANCE,
	ERROR_NOT_ENOUGH_RESOURCE,
	ERROR_BUILDING_DEPENDENCY_MISSING,
	ERROR_BUILDING_CANNOT_UPGRADE,
	ERROR_BUILDING_INVALID_POSITION,
	ERROR_BUILDING_QUEUE_FULL,
	ERROR_BUILDING_NOT_EXISTS,
	ERROR_NOT_ENOUGH_GEM,
	ERROR_INVALID_TROOP_OPERATION_SOURCE,
	ERROR_INVALID_TROOP_OPERATION_TARGET,
	ERROR_TROOP_NOT_ENOUGH_AMOUNT,
	ERROR_BUILDING_NOT_READY,
	ERROR_BUILDING_NO_TRAINING_SPACE,
	ERROR_BAG_INVALID_SLOT,
	ERROR_BAG_SLOT_IS_OCCUPIED,
	ERROR_BAG_IS_NOT_EMPTY,
	ERROR_BAG_NOT_ENOUGH_AMOUNT,
	ERROR_USER_EMAIL_PASSWORD_MISMATCH,
	ERROR_USER_INVALID_EMAIL_PASSWORD,
	ERROR_USER_EMAIL_ALREADY_REGISTERED,
	ERROR_USER_INVALID_VERIFICATION_CODE,
	ERROR_USER_RESTORE_COOL_DOWN,
	ERROR_USER_INVALID_ACCOUNT_STATE,
	ERROR_USER_ACCOUNT_NOT_EXISTS,
	ERROR_BAG_NOT_ENOUGH_SLOT,
	ERROR_BUFF_IN_COOLDOWN,
	ERROR_BUILDING_MAX_OUT,
	ERROR_ARMY_MARCH_MAX_OUT,
	ERROR_TELEPORT_INVALID_LOCATION,
	ERROR_MAIL_OUT_OF_STARS,
	ERROR_USER_NAME_ALREADY_EXISTS,
	ERROR_GUILD_NAME_ALREADY_EXISTS,
	ERROR_GUILD_SHORT_CODE_ALREADY_EXISTS,
	ERROR_GUILD_ALREADY_JOINED,
	ERROR_GUILD_CREATE_REQUIRE_TECH,
	ERROR_SEARCH_TERM_TOO_SHORT,
	ERROR_GUILD_NOT_ENOUGH_FAME,
	ERROR_GUILD_JOIN_CLOSED,
	ERROR_GUILD_NO_PERMISSION,
	ERROR_GUILD_ALREADY_APPLIED,
	ERROR_GUILD_ALREADY_INVITED,
	ERROR_GUILD_ALREADY_JOINED_OTHER,
	ERROR_GUILD_BROADCAST_COOLDOWN,
	ERROR_MARK_SLOTS_MAX_OUT,
	ERROR_EMAIL_SYSTEM_DOWN,
	ERROR_ATTACK_NO_ARMY_NEARBY,
	ERROR_ATTACK_TARGET_UNDER_ATTACK,
	ERROR_ATTACK_TARGET_UNDER_SHIELD,
	ERROR_ATTACK_TARGET_INVALID,
	ERROR_ATTACK_REPORT_UPLOAD_FAILED,
	ERROR_ATTACK_ANTI_SPY_ON,
	ERROR_USER_NAME_INVALID_CHARACTER,
	ERROR_GUILD_NAME_INVALID_CHARACTER,
	ERROR_GUILD_SHORT_CODE_INVALID_CHARACTER,
	ERROR_TELEPORT_UNDER_ATTACK,
	ERROR_ATTACK_SOURCE_UNDER_ATTACK,
	ERROR_ATTACK_TARGET_MISSING,
	ERROR_HARVEST_UNDER_ATTACK,
	ERROR_MAIL_RECIPIENT_BLOCKED,
	ERROR_MAIL_SENDER_BLOCKED,
	ERROR_USER_NAME_TOO_SHORT,
	ERROR_TECH_LEVEL_MAX_OUT,
	ERROR_TECH_NOT_READY,
	ERROR_TECH_QUEUE_FULL,
	ERROR_TEMPLE_IN_OTHER_FACTION,
	ERROR_TELEPORT_IN_OTHER_FACTION,
	ERROR_TEMPLE_ATTACK_WITHOUT_GUILD,
	ERROR_BUILDING_NO_HEALING_SPACE,
	ERROR_USER_BANNED,
	ERROR_DEVICE_BANNED,
	ERROR_GUILD_DIFFERENT_FACTION,
	ERROR_ATTACK_GUILD_MEMBER,
	ERROR_PAYMENT_INVALID_ITEM,
	ERROR_PAYMENT_INVALID,
	ERROR_PAYMENT_CONNECTION,
	ERROR_FACTION_INVASION_DISABLED,
	ERROR_REPORT_OUT_OF_STARS,
	ERROR_ATTACK_PENDING_ATTACK,
	ERROR_GUILD_DIFFERENT_SERVER,
	ERROR_USER_MAX_FRIEND_GIFT,
	ERROR_USER_NOT_IN_GUILD,
	ERROR_USER_STILL_IN_GUILD,
	ERROR_VIDEO_ADS,
	ERROR_SPY_NO_SAGE,
	ERROR_BUILDING_NO_TROOP_CAPACITY,
	ERROR_ARMY_SIZE_MAX_OUT,
	ERROR_BUILDING_CANNOT_DESTROY,
	ERROR_USER_GIFT_PASS_DISABLED,
	ERROR_TELEPORT_NEAR_CITY,
	ERROR_SPY_TECH_NOT_READY,
	ERROR_ARMY_CANNOT_RETREAT,
	ERROR_ARMY_CROSS_KINGDOM,
	ERROR_TELEPORT_ARMY_IN_RETREAT,
	ERROR_ARMY_MAX_SPEED_UP,
	ERROR_TEMPLE_EXCEED_TROOP_CAPACITY,
	ERROR_REVIVE_NO_HOSPITAL,
	ERROR_REVIVE_NO_TECHNOLOGY,
	ERROR_REVIVE_ALREADY_REVIVED,
	ERROR_BUILDING_NO_HEALING_SLOT,
	ERROR_BUILDING_NO_TRAINING_SLOT,
	ERROR_SHOP_NEW_USER_GIFT_CLAIMED,
	ERROR_RELOCATION_ARMIES_OUTSIDE,
	ERROR_RELOCATION_IN_GUILD,
	ERROR_RELOCATION_CITY_LEVEL,
	ERROR_TELEPORT_RANDOM_FOREIGN,
	ERROR_CONTINENT_NOT_READY,
	ERROR_SHOP_SIGN_IN_GIFT_CLAIMED,
	ERROR_USER_ALREADY_REFERRED,
	ERROR_USER_REFERRER_NOT_FOUND,
	ERROR_CHAT_BANNED,
	ERROR_CHAT_ALREADY_REPORTED,
	ERROR_LOGIN_NOT_ANDROID_BETA,
	ERROR_GUILD_FULL,
	ERROR_GUILD_RECRUIT_COOLDOWN,
	ERROR_QUEST_REPLACE_COOLDOWN,
	ERROR_USER_NO_REGISTERED_EMAIL,
	ERROR_USER_ONE_PER_KINGDOM,
	ERROR_USER_MAX_ACCOUNTS_PER_EMAIL,
	ERROR_USER_FACTION_NOT_EXIST,
	ERROR_FACTION_SWITCH_DISABLED,
	ERROR_TELEPORT_IN_COOLDOWN,
	ERROR_GUILD_OWNS_FORTRESS,
	ERROR_GUILD_GIFT_OUT_OF_DATE,
	ERROR_GUILD_GIFT_CLAIMED,
	ERROR_ARMY_UNINTENDED_COLLISION,
	ERROR_NO_TITLE_PERMISSION,
	ERROR_TITLE_ALREADY_ISSUED,
	ERROR_TITLE_DIFFERENT_FACTION,
	ERROR_USER_DEVICE_NOT_FOUND,
	ERROR_HERO_NOT_ENOUGH_POINTS,
	ERROR_HERO_MAX_SKILL_LEVEL,
	ERROR_TELEPORT_ARMY_OUTSIDE,
	ERROR_CROSS_KINGDOM_ATTACKER_LEAVING,
	ERROR_CROSS_KINGDOM_DEFENDER_LEAVING,
	ERROR_NO_SHIELD_NEAR_TEMPLE,
	ERROR_CROSS_KINGDOM_TEMPLE_ONLY,
	ERROR_GUILD_TRANSFER_LEADER_BEFORE_QUIT,
	ERROR_CROSS_KINGDOM_NO_TEMPLE,
	ERROR_USER_ATTACK_CONFIRM,
	ERROR_ARMY_NO_UNITS,
	ERROR_USER_GIFT_LEVEL_TOO_LOW,
	ERROR_TELEPORT_OTHER_GUILD_HOMELAND,
	ERROR_TEMPLE_OTHER_GUILD_HOMELAND,
	ERROR_GUILD_REGION_ALREADY_OWNED,
	ERROR_GUILD_CONQUER_TARGET_MAX,
	ERROR_GUILD_COMPLEX_RESET_COOLDOWN,
	ERROR_GUILD_DONATION_IN_COOLDOWN,
	ERROR_GUILD_CONQUER_REGION_MAX,
	ERROR_NO_SHIELD_TELEPORT_NEAR_TEMPLE,
	ERROR_GUILD_NOT_EXISTS,
	ERROR_USER_NOT_EXISTS,
	ERROR_ARENA_MAP_GIFT_NOT_JOIN,
	ERROR_ARENA_SIGNUP_NO_CREATE_GUILD,
	ERROR_ARENA_USER_NOT_SIGNUP,
	ERROR_ARENA_GUILD_NOT_SIGNUP,
	ERROR_ARENA_GUILD_NOT_READY,
	ERROR_ARENA_GUILD_JOIN_INSIDE,
	ERROR_ARENA_GUILD_JOIN_OUTSIDE,
	ERROR_FACTION_WAR_TECHNOLOGY,
	/// <summary>
	/// The explicit 164 skips 163, which no name takes; the five names after it are 165 to 169.
	/// </summary>
	ERROR_THRONE_NO_SHIELD = 164,
	ERROR_THRONE_NO_XK_TELEPORT,
	ERROR_THRONE_GUILD_FREEZE,
	ERROR_THRONE_NO_NEAR_SHIELD,
	ERROR_THRONE_GUILD_KICK,
	ERROR_THRONE_USER_FREEZE,
	/// <summary>
	/// The explicit 170 starts a new run, making ERROR_EMPEROR_BEING_ATTACKED 171.
	/// </summary>
	ERROR_EMPEROR_ATTACKING = 170,
	ERROR_EMPEROR_BEING_ATTACKED,
	/// <summary>
	/// ERROR_MAX_COUNT is 172, and the four names after it count on to 176, so it is not the
	/// largest value in the enum.
	/// </summary>
	ERROR_MAX_COUNT = 172,
	ERROR_ATTACK_GUILD_CONQUER_NEED_CAPITAL,
	ERROR_ATTACK_GUILD_CONQUER_TARGET_LIMIT_REACHED,
	ERROR_GUILD_TARGET_LIMIT,
	ERROR_GUILD_REGION_LIMIT
}
public interface IUnitLocator
{
	IVectorProvider LookupUnit (int unitId);
}
public interface IItemHandler
{
	void Handle (object item);
	void Handle (ManagedSocket socket);
	/// <summary>
	/// True when the reply is a reliable clock sample for the latency tracker (async requests: the ping).
	/// </summary>
	bool Handle ();
	int ActionCode { get; }
	object RequestData { get; }
	System.Type ResponseType { get; }
}
public enum UnitAction
{
	Idle,	// 0
	/// <summary>
	/// Walk, Attack and Spying take 1, 2 and 3 in declaration order.
	/// </summary>
	Walk,
	Attack,
	Spying
}
public enum ItemAction
{
	/// <summary>
	/// Use, Equip and Destroy take 0, 1 and 2 in order.
	/// </summary>
	Use,
	Equip,
	Destroy
}
public delegate object ValueResolver (string name);
/// <summary>
/// Groups a string key with a TypeReflectionCache getter and the type of value it yields. As a
/// struct it is copied on assignment, so changing a field on a copy leaves the stored binding as it
/// was.
/// </summary>
internal struct ServiceBinding
{
	public string Key;
	public TypeReflectionCache.ValueGetter Binding;
	public System.Type ValueType;
}
public interface IUpdatable
{
	void OnUpdate ();
}
public interface IBattleContext {
    IUnitCollection Engine { get; }
    int CommandDelay { get; }
    int ViewOffsetX { get; }
    int ViewOffsetY { get; }
    float AttackerPowerToHonorRatio { get; }
    int MaxUnitsOnBattleField { get; }
    IPlayerResources ArmyLoad { get; }
    IPathRoute AttackerGrid { get; }
    IPathRoute DefenderGrid { get; }
    void SetupBattle (int x0, int y0, int x1, int y1, int width, int height);
    System.Collections.Generic.List<IArmyUnit> FindUnitsNear (int side, int kind, Mineria.Data.Fix64Point center, Mineria.Data.Fix64 radius);
    System.Collections.Generic.List<IArmyUnit> CollectUnits (int side, int kind, Mineria.Data.Fix64Point center, Mineria.Data.Fix64 radius);
    System.Collections.Generic.List<IArmyUnit> FindUnitsInRect (int side, int kind, Mineria.Data.Fix64Rect area);
    int CountUnits (int side);
    int GetSideCapacity (int side);
    /// <summary>
    /// Whether troops may be put down on this cell, and the unit data of a troop type, level and
    /// side.
    /// </summary>
    bool IsDeployable (int x, int y);
    UnitData GetUnitData (int type, int level, int side);
    MapObjectData GetMapObjectData (int type, int level, int side);
    /// <summary>
    /// The config record (ammo, explosion) with this id.
    /// </summary>
    ServerConfigRecord GetValue (int id);
    /// <summary>
    /// The area that a side's units head for (the other side's base) and the margin added around it.
    /// </summary>
    Mineria.Data.Fix64Rect GetTargetArea (int side);
    int GetAreaMargin (int side);
    Strategy GetStrategy (int type, int side);
    /// <summary>
    /// For a handle from StartBattle: whether it is a running search; a step that hands a found path
    /// to the listener (false while none is ready); and cancelling it.
    /// </summary>
    bool IsPathStarted (object request);
    /// <summary>
    /// A caller calls this repeatedly until it returns true, and the path then reaches the listener
    /// through NotifyPath.
    /// </summary>
    bool StepPath (object request);
    void CancelPath (object request);
    /// <summary>
    /// Takes the same six coordinates as SetupBattle plus a seed and the listener. The handle it
    /// returns is typed object, so callers keep it unchanged for the three methods above.
    /// </summary>
    object StartBattle (int x0, int y0, int x1, int y1, int width, int height, int seed, IMovementListener listener);
}
public delegate string ValueFormatter(object value);
/// <summary>
/// Four unsigned 32-bit words held by value; copying the struct copies all four, so a copy changed
/// on its own leaves the original untouched.
/// </summary>
internal struct RandomState
{
	public uint StateA;
	public uint StateB;

	public uint StateC;

	public uint StateD;
}
public interface IPathRoute
{
	int GetStartIndex ();
	int GetEndIndex ();
	// Each implementation names the cell queries its own way. Each name leads on to the next, so
	// an implementation gives one name of each set.
	bool IsWalkable (int x, int y) => HasCellOwner (x, y);
	bool HasCellOwner (int x, int y) => IsPassable (x, y);
	bool IsPassable (int x, int y) => IsWalkable (x, y);
	/// <summary>
	/// CellValue, CellOwner and GetCost work the same way. For example, if only GetCost is
	/// implemented, CellValue(x, y) calls CellOwner, which calls GetCost, so all three give one
	/// answer.
	/// </summary>
	int CellValue (int x, int y) => CellOwner (x, y);
	int CellOwner (int x, int y) => GetCost (x, y);
	int GetCost (int x, int y) => CellValue (x, y);
	/// <summary>
	/// GetCellItem and GetNode form a ring of two, so one of them must be implemented.
	/// </summary>
	IRankedItem GetCellItem (int x, int y) => GetNode (x, y);
	IRankedItem GetNode (int x, int y) => GetCellItem (x, y);
	/// <summary>
	/// Unless overridden, both of these report exactly what IsWalkable reports for the cell.
	/// </summary>
	bool IsPlaceable (int x, int y) => IsWalkable (x, y);
	bool IsTileBuilt (int x, int y) => IsWalkable (x, y);
	/// <summary>
	/// The start index counts the columns and the end index the rows.
	/// </summary>
	int __ned95463e475be6dc922e125e () => GetStartIndex ();
	/// <summary>
	/// Whether the cell's bit is set (the cell is blocked).
	/// </summary>
	bool __ned95463e475be6dc922e125e (int x, int y) => !IsWalkable (x, y);
	/// <summary>
	/// Pairs with the no-argument overload above; both read the route's indices with no range check
	/// of their own.
	/// </summary>
	int __n2bf9c6c045ea2f2fd158a4a1 () => GetEndIndex ();
}
public interface IGridMap
{
	MapObjectData GetCell (long x, long y);
	int GetCellIndex (long position);
}
/// <summary>
/// As an IComparable, items can be ordered, for instance in a sorted list; the ordering itself
/// comes from each implementation's CompareTo.
/// </summary>
public interface IRankedItem : System.IComparable<IRankedItem>
{
	int GetPriority ();
	int GetRank ();
	int GetWeight ();
	void AddAmount (int amount);
	int GetCount ();
	void SetPriority (int priority);
	void Combine (Duration duration);
	void Combine (IRankedItem other);
	int GetX ();
	IRankedItem GetParent ();
	Duration GetRegion ();
	/// <summary>
	/// By default this returns the same Duration as GetRegion.
	/// </summary>
	Duration GetState () => GetRegion ();
}
public delegate void UnitEventHandler(IArmyUnit unit, IPendingAttack attack);
/// <summary>
/// Extends IAsyncResult, so a request also carries the standard completion members such as
/// IsCompleted and AsyncWaitHandle alongside BeginMarch and EndMarch.
/// </summary>
public interface IMarchRequest : System.IAsyncResult
{
	void BeginMarch (int fromX, int fromY, int toX, int toY, int unitId, int flags, IPathRoute route, object state);
	void EndMarch ();
	void Step ();
	System.Collections.Generic.List<Mineria.Data.Point> GetPath ();
	/// <summary>
	/// One step of the search, then the path found so far (null until it is complete).
	/// </summary>
	System.Collections.Generic.List<Mineria.Data.Point> __n000d09d607ed9b4047968ad0 ()
	{
		// Step runs before GetPath so each call advances the search once; a caller loops until the
		// returned list is non-null.
		Step ();
		return GetPath ();
	}
}
public interface IPathFinder
{
	IPathRoute GetRoute ();
	void SetRoute (IPathRoute route);
	System.Collections.Generic.List<Mineria.Data.Point> FindPath (int fromX,
	int fromY,
	int toX,
	int toY,
	int width,
	int height);
	/// <summary>
	/// BeginFindPath and EndFindPath follow the Begin/End asynchronous pattern: the IAsyncResult
	/// returned here is what EndFindPath takes back in order to yield the path.
	/// </summary>
	System.IAsyncResult BeginFindPath (int fromX,
	int fromY,
	int toX,
	int toY,
	int width,
	int height,
	object state);
	System.Collections.Generic.List<Mineria.Data.Point> EndFindPath (System.IAsyncResult result);
	/// <summary>
	/// By default SetMask is simply another name for SetRoute.
	/// </summary>
	void SetMask (IPathRoute route) => SetRoute (route);
	/// <summary>
	/// By default this runs the same synchronous search as FindPath with the same six arguments and
	/// returns its list unchanged.
	/// </summary>
	System.Collections.Generic.List<Mineria.Data.Point> CheckObstructionBlocking (int fromX, int fromY, int toX, int toY, int width, int height) => FindPath (fromX, fromY, toX, toY, width, height);
}
public interface IUnitCollection : Mineria.Data.INotifyCollectionChanged
{
	int AllocateUnitId ();
	int GetCurrentTick ();
	int NextRandom ();
	int __ne4b2eef9293ae67092c9f4c9 ();
	bool IsReady ();
	long GetStartTime ();
	long GetCurrentTime ();
	int GetElapsedTime ();
	long __ndab395425e3080e9796dd02d ();
	/// <summary>
	/// This overload shares its name with the one above but takes a unit and returns nothing, while
	/// the other takes nothing and returns a long.
	/// </summary>
	void __ndab395425e3080e9796dd02d (IUnitState unit);
	int __nd622e2bee2f56c1251329ac4 ();
	string GetIntervalName ();
	/// <summary>
	/// These four lookups all take a unitTag and return states in a dictionary keyed by int; which
	/// units each one selects is up to the implementation.
	/// </summary>
	System.Collections.Generic.Dictionary<int, IUnitState> __nd622e2bee2f56c1251329ac4 (int unitTag);
	System.Collections.Generic.Dictionary<int, IUnitState> GetTeamUnits (int unitTag);
	System.Collections.Generic.Dictionary<int, IUnitState> GetUnitsByTag (int unitTag);
	System.Collections.Generic.Dictionary<int, IUnitState> GetUnits (int unitTag);
	void SetSpeed (int speed);
	void SetReadyHandler (System.Action callback);
	void SetEndHandler (System.Action callback);
	void SetCarnageHandler (System.Action callback);
	void SetCommandHandler (PayloadCallback callback);
	/// <summary>
	/// Start runs from the first tick; ProcessBattleActions catches up after a delay in seconds and
	/// returns the time from the continuation point to the end.
	/// </summary>
	void Start (TimedEntry[] entries, int ticks, string key);
	long ProcessBattleActions (TimedEntry[] entries, int ticks, string key, int delay);
	void Stop ();
	void SendCommand (string command, int delay);
	/// <summary>
	/// Differs from SendCommand only by the unit id it targets; both take a string command and a
	/// delay.
	/// </summary>
	void SendUnitCommand (int unitId, string command, int delay);
	void AddUnit (IUnitState unit);
}
/// <summary>
/// Being comparable, a collection of unit states can be sorted, and through IBatchableUpdate the
/// states also take part in batched updates.
/// </summary>
public interface IUnitState : System.IComparable<IUnitState>, Mineria.Data.IBatchableUpdate
{
	int Hash { get; }
	int UnitID { get; }
	int UnitTag { get; }
	long UpdateTime { get; }

    bool IsViewAware { get; }
	void MarkUpdated (long time);
	void SetUpdateTime (long time);
	bool TryUpdate (long time, string source);
	void ApplyDelta (long delta);
	void RefreshTime (long time);
}
public interface ISlotIndexed {
	int GetSlot ();
	void SetSlot (int slot);
	void SetSlotRange (long owner, int start, int end);
}
public interface IUnitLookup
{
    /// <summary>
    /// Unlike IUnitLocator.LookupUnit, which takes only the id, this lookup takes a string key as
    /// well and returns the unit's state rather than a vector provider.
    /// </summary>
    IUnitState LookupUnit (int unitId, string key);
}
