using System.Collections.Generic;
using Mineria.Data;

/// <summary>
/// The battle field behind a battle or a replay: the engine (a GameEventQueue paced by T), the unit
/// tables of both sides, the grids and the unit searches. Side 1 attacks, side 2 defends. The grids
/// are laid out as the city's own (CityBase.RebuildGrids): the walking grid holds the buildings'
/// footprints, the deploy grid their footprints with a border and the defense ring.
/// </summary>
public abstract class BattleField<T> : DisposableObject, IBattleContext where T : ISlotIndexed, new()
{
	private IUnitCollection mEngine;
	private IUnitLookup mLookup;
	private int mCommandDelay;
	private int mMaxUnits;
	private float mHonorRatio;
	private int[] mSideCapacity;
	private int mAreaMargin;
	private IPlayerResources mArmyLoad;
	private IItemLookup mItems;
	private ITileProvider mAttackerUnits;
	private IGridMap mAttackerObjects;
	private ITileProvider mDefenderUnits;
	private IGridMap mDefenderObjects;
	private BitGrid mAttackerGrid;
	private BitGrid mDefenderGrid;
	private Dictionary<int, ArmySpatialGrid> mSpatialGrids = new Dictionary<int, ArmySpatialGrid>();

	/// <summary>
	/// The field is width by height cells, with a band of 6 around it. interval is the engine's tick
	/// in milliseconds, commandDelay the ticks before a sent command runs, sideCapacity the deploy
	/// capacity of side 1, 2, ... in this order.
	/// </summary>
	protected BattleField(int width, int height, int maxUnits, IPlayerResources armyLoad, IItemLookup items, ITileProvider attackerUnits, IGridMap attackerObjects, ITileProvider defenderUnits, IGridMap defenderObjects, int interval, int commandDelay, float honorRatio, int[] sideCapacity, int areaMargin)
	{
		mMaxUnits = maxUnits;
		mArmyLoad = armyLoad;
		mItems = items;
		mAttackerUnits = attackerUnits;
		mAttackerObjects = attackerObjects;
		mDefenderUnits = defenderUnits;
		mDefenderObjects = defenderObjects;
		mCommandDelay = commandDelay;
		mHonorRatio = honorRatio;
		mSideCapacity = sideCapacity;
		mAreaMargin = areaMargin;
		mAttackerGrid = new BitGrid(width + 12, height + 12);
		mDefenderGrid = new BitGrid(width + 12, height + 12);
		RebuildGrids(false);
		mLookup = new MarchCommandFactory(this);
		mEngine = GameEventQueue.Create(interval, mLookup, new T());
		mEngine.CollectionChanged += OnUnitsChanged;
	}

	public IUnitCollection Engine
	{
		get { return mEngine; }
	}

	public int CommandDelay
	{
		get { return mCommandDelay; }
	}

	public int ViewOffsetX
	{
		get { return mDefenderGrid.GetStartIndex() / 2; }
	}

	public int ViewOffsetY
	{
		get { return mDefenderGrid.GetEndIndex() / 2; }
	}

	public float AttackerPowerToHonorRatio
	{
		get { return mHonorRatio; }
	}

	public int MaxUnitsOnBattleField
	{
		get { return mMaxUnits; }
	}

	public IPlayerResources ArmyLoad
	{
		get { return mArmyLoad; }
	}

	public IPathRoute AttackerGrid
	{
		get { return mAttackerGrid; }
	}

	public IPathRoute DefenderGrid
	{
		get { return mDefenderGrid; }
	}

	/// <summary>
	/// Puts amount troops of a type and level on the field for a side at once, from inside the
	/// battle (stationed troops, troops an attack drops). Nothing is sent to the server.
	/// </summary>
	public void SetupBattle(int type, int level, int amount, int x, int y, int side)
	{
		IUnitState unit = mLookup.LookupUnit(mEngine.AllocateUnitId(), MarchCommandFactory.CreateDeployCommand(type, level, amount, side, x, y).ToJson());
		if (unit != null)
		{
			mEngine.AddUnit(unit);
		}
	}

	/// <summary>
	/// Through the side's spatial grid: units strictly inside the circle.
	/// </summary>
	public List<IArmyUnit> FindUnitsNear(int side, int kind, Fix64Point center, Fix64 radius)
	{
		ArmySpatialGrid grid;
		lock (mSpatialGrids)
		{
			if (mSpatialGrids.TryGetValue(side, out grid))
			{
				return grid.FindArmiesInRange(kind, center, radius);
			}
		}
		return new List<IArmyUnit>();
	}

	/// <summary>
	/// Through all the side's units; a negative radius takes them all.
	/// </summary>
	public List<IArmyUnit> CollectUnits(int side, int kind, Fix64Point center, Fix64 radius)
	{
		List<IArmyUnit> result = new List<IArmyUnit>();
		foreach (IArmyUnit unit in GetArmyUnits(side))
		{
			if (unit.ArmyUnitInfo.MatchesTargetKind(kind) && (radius < Fix64.Zero || Fix64Point.Distance(center, unit.Position) < radius))
			{
				result.Add(unit);
			}
		}
		return result;
	}

	public List<IArmyUnit> FindUnitsInRect(int side, int kind, Fix64Rect area)
	{
		List<IArmyUnit> result = new List<IArmyUnit>();
		foreach (IArmyUnit unit in GetArmyUnits(side))
		{
			if (unit.ArmyUnitInfo.MatchesTargetKind(kind) && area.Contains(unit.Position))
			{
				result.Add(unit);
			}
		}
		return result;
	}

	/// <summary>
	/// The side's troops on the field, buildings not counted.
	/// </summary>
	public int CountUnits(int side)
	{
		int count = 0;
		foreach (IArmyUnit unit in GetArmyUnits(side))
		{
			if (!MarchCommandFactory.IsBaseUnit(unit))
			{
				count++;
			}
		}
		return count;
	}

	public int GetSideCapacity(int side)
	{
		return mSideCapacity[side - 1];
	}

	public bool IsDeployable(int x, int y)
	{
		return mAttackerGrid.IsWalkable(x + ViewOffsetX, y + ViewOffsetY);
	}

	public UnitData GetUnitData(int type, int level, int side)
	{
		return (side == 1 ? mAttackerUnits : mDefenderUnits).GetTile(type, level);
	}

	public MapObjectData GetMapObjectData(int type, int level, int side)
	{
		return (side == 1 ? mAttackerObjects : mDefenderObjects).GetCell(type, level);
	}

	public ServerConfigRecord GetValue(int id)
	{
		return mItems.GetItem(id);
	}

	/// <summary>
	/// The rectangle around the other side's buildings (traps left out); the whole field when it
	/// has none.
	/// </summary>
	public Fix64Rect GetTargetArea(int side)
	{
		bool found = false;
		Fix64 left = Fix64.Zero;
		Fix64 right = Fix64.Zero;
		Fix64 bottom = Fix64.Zero;
		Fix64 top = Fix64.Zero;
		foreach (IArmyUnit unit in GetArmyUnits(ClientConstants._FlipUnitTag(side)))
		{
			if (MarchCommandFactory.IsBaseUnit(unit) && !unit.ArmyUnitInfo.IsTrap)
			{
				Fix64Point p = unit.Position;
				left = found && left < p.X ? left : p.X;
				right = found && right > p.X ? right : p.X;
				bottom = found && bottom < p.Y ? bottom : p.Y;
				top = found && top > p.Y ? top : p.Y;
				found = true;
			}
		}
		if (!found)
		{
			return new Fix64Rect(new Fix64Point(0, 0), (Fix64)mDefenderGrid.GetStartIndex(), (Fix64)mDefenderGrid.GetEndIndex());
		}
		return new Fix64Rect(new Fix64Point((left + right) / (Fix64)2, (bottom + top) / (Fix64)2), right - left, top - bottom);
	}

	public int GetAreaMargin(int side)
	{
		return mAreaMargin;
	}

	/// <summary>
	/// The defending city's strategy for a unit type; the attacker's units all take the first.
	/// </summary>
	public Strategy GetStrategy(int type, int side)
	{
		CityBase city = (side == 1 ? mAttackerObjects : mDefenderObjects) as CityBase;
		int[] strategies = side != 1 && city != null ? city.DefenseStrategy : null;
		return strategies != null && type >= 0 && type < strategies.Length ? (Strategy)strategies[type] : default(Strategy);
	}

	/// <summary>
	/// Searches a path from one cell to a target rectangle over the walking grid at once; units of
	/// target kind 1 fly straight. The path reaches the listener on the next StepPath. Null when no
	/// path exists.
	/// </summary>
	public object StartBattle(int x0, int y0, int x1, int y1, int width, int height, int seed, IMovementListener listener)
	{
		List<Fix64Point> path = new List<Fix64Point>();
		if (seed == 1)
		{
			path.Add(new Fix64Point(x0, y0));
			path.Add(new Fix64Point(x1, y1));
		}
		else
		{
			PathSearch search = new PathSearch();
			search.BeginMarch(x0 + ViewOffsetX, y0 + ViewOffsetY, x1 + ViewOffsetX, y1 + ViewOffsetY, width, height, mDefenderGrid, null);
			while (!search.IsCompleted)
			{
				search.Step();
			}
			List<Point> cells = search.GetPath();
			search.Dispose();
			if (cells == null)
			{
				return null;
			}
			foreach (Point cell in cells)
			{
				path.Add(new Fix64Point(cell.X - ViewOffsetX, cell.Y - ViewOffsetY));
			}
		}
		return new PathRequest() { Path = path, Listener = listener };
	}

	public bool IsPathStarted(object request)
	{
		return request is PathRequest;
	}

	public bool StepPath(object request)
	{
		PathRequest pending = request as PathRequest;
		if (pending == null || pending.Listener == null)
		{
			return false;
		}
		IMovementListener listener = pending.Listener;
		pending.Listener = null;
		listener.NotifyPath(this, mEngine.GetCurrentTime(), pending.Path);
		return true;
	}

	public void CancelPath(object request)
	{
		PathRequest pending = request as PathRequest;
		if (pending != null)
		{
			pending.Listener = null;
		}
	}

	protected override void _DisposeInternal()
	{
		mEngine.CollectionChanged -= OnUnitsChanged;
		ResourceHelper.DestroyAndClear(ref mEngine);
		lock (mSpatialGrids)
		{
			foreach (ArmySpatialGrid grid in mSpatialGrids.Values)
			{
				grid.Dispose();
			}
			mSpatialGrids.Clear();
		}
		mAttackerGrid.Dispose();
		mDefenderGrid.Dispose();
	}

	private List<IArmyUnit> GetArmyUnits(int side)
	{
		List<IArmyUnit> result = new List<IArmyUnit>();
		Dictionary<int, IUnitState> units = mEngine.GetTeamUnits(side);
		lock (units)
		{
			foreach (IUnitState unit in units.Values)
			{
				IArmyUnit army = unit as IArmyUnit;
				if (army != null)
				{
					result.Add(army);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Keeps the spatial grids and the blocked cells in step with the units on the field.
	/// </summary>
	private void OnUnitsChanged(object sender, CollectionChangedEventArgs e)
	{
		bool added = e.Action == NotifyCollectionChangedAction.Add;
		System.Collections.IEnumerable units = added ? e.NewItems : e.OldItems;
		if (units == null)
		{
			return;
		}
		bool rebuild = false;
		foreach (object item in units)
		{
			IUnitState state = item as IUnitState;
			IArmyUnit unit = item as IArmyUnit;
			if (state == null || unit == null)
			{
				continue;
			}
			rebuild |= MarchCommandFactory.IsBaseUnit(unit);
			lock (mSpatialGrids)
			{
				ArmySpatialGrid grid;
				if (!mSpatialGrids.TryGetValue(state.UnitTag, out grid))
				{
					grid = new ArmySpatialGrid(mDefenderGrid.GetStartIndex(), mDefenderGrid.GetEndIndex(), 8, ViewOffsetX, ViewOffsetY);
					mSpatialGrids.Add(state.UnitTag, grid);
				}
				if (added)
				{
					grid.AddArmy(unit);
				}
				else
				{
					grid.RemoveArmy(unit);
				}
			}
		}
		if (rebuild)
		{
			RebuildGrids(true);
		}
	}

	/// <summary>
	/// Marks the grids anew from the buildings still standing (traps left out), as
	/// CityBase.RebuildGrids does for the city. Before the battle starts the engine holds no units.
	/// </summary>
	private void RebuildGrids(bool withUnits)
	{
		mDefenderGrid.ClearAll();
		mAttackerGrid.ClearAll();
		for (int side = 1; withUnits && side <= 2; side++)
		{
			foreach (IArmyUnit unit in GetArmyUnits(side))
			{
				if (MarchCommandFactory.IsBaseUnit(unit) && !unit.ArmyUnitInfo.IsTrap)
				{
					MapObjectData info = GetMapObjectData(unit.UnitType, unit.UnitLevel, side);
					info.FillFootprint(mDefenderGrid, (int)unit.Position.X, (int)unit.Position.Y, true, 0);
					info.FillFootprint(mAttackerGrid, (int)unit.Position.X, (int)unit.Position.Y, true, 2 + info.Yield);
				}
			}
		}
		CityBase.AttackLayout(mDefenderGrid);
		CityBase.AttackLayout(mAttackerGrid);
		CityBase.DefenseLayout(mAttackerGrid);
	}

	private sealed class PathRequest
	{
		internal List<Fix64Point> Path;
		internal IMovementListener Listener;
	}
}
