/*
 * Models one player city on the client: its buildings, troops, wounded troops, stored resources
 * and map position, with the StringKey members read and written through the array and value
 * properties. Crystal, Mithril and Gold are not kept in fields of their own. Reads sum the
 * inventory of built storage buildings plus the CityHall loot, and writes spread the new total
 * back over those buildings, parking any surplus in the loot. Most player actions first call
 * _InvalidateQueue to bring building states up to server time. They then act through the Building,
 * or, when no builder or sage is free, show a dialog for the earliest running task and retry when
 * it is dismissed. Each change to the building list rebuilds the two occupancy grids and refreshes
 * the storage-full flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
using SH.Protocol;
using SH.Scene;

public sealed partial class CityBase : ObservableEntity, IUpdatable, ITileProvider, IGridMap
{
	/// <summary>
	/// Continent uses it as the map cell key when MapCellID is empty, it is sent as Name in every
	/// BattleReportData command, and MigrateCity replaces it with the route id from the server.
	/// </summary>
	[StringKey("ID")] public string Id;

	/// <summary>
	/// IsArmy is true when this is 1, and DisplayName picks a different localized default name when
	/// it is 0.
	/// </summary>
	[StringKey("A")] public long Kind;

	/// <summary>
	/// PosX and PosY are tile coordinates on the continent. The teleport callbacks overwrite them,
	/// and MapLocation, MapPoint and HasThrone read them.
	/// </summary>
	[StringKey("B")] public long PosX;

	[StringKey("C")] public long PosY;

	[Singleton] public ResourceInfo resourceInfo;

	/// <summary>
	/// When this is Army and army is set, resource reads and writes go to the army. Army and Remote
	/// also switch the storage properties to the army's load, and Normal gates the follow-up work
	/// in OnBuildingUpgraded, OnTechnologyChanged and AddTroops.
	/// </summary>
	[Singleton] public CityState state;

	/// <summary>
	/// Used only when state selects it and it is non-null. Otherwise every resource and storage
	/// property falls back to the building sums.
	/// </summary>
	[Singleton] public Army army;

	/// <summary>
	/// First source tried by GetTile. When it is null, GetTile falls back to Player.Current and
	/// then to LevelTable2.Current.
	/// </summary>
	[Singleton] public ITileProvider cityStorage;

	/// <summary>
	/// First source tried by GetCell and GetCellIndex. When it is null, both fall back to
	/// FormationTable.Current.
	/// </summary>
	[Singleton] public IGridMap troopSource;

	/// <summary>
	/// Listener lists filled by the Register and Unregister pairs below and disposed in
	/// _DisposeInternal. RebuildGrids, OnBuildingUpgraded and the Notify methods invoke them.
	/// </summary>
	[Singleton] private DisposableEvent onMoving = new DisposableEvent();
	[Singleton] private DisposableEvent onTroopChanged = new DisposableEvent();
	[Singleton] private DisposableEvent onLayoutChanged = new DisposableEvent();
	[Singleton] private DisposableEvent onUpgrading = new DisposableEvent();
	[Singleton] private DisposableEvent onTechChanged = new DisposableEvent();
	[Singleton] private DisposableEvent onStateChanged = new DisposableEvent();

	/// <summary>
	/// The list fields are built by their initializers before this body runs, so the subscriptions
	/// are safe. _DisposeInternal removes the same three handlers.
	/// </summary>
	public CityBase()
	{
		buildings.CollectionChanged += new EventHandler<CollectionChangedEventArgs>(_OnBuildingsChanged);
		troops.PropertyChanged += new PropertyChangedEventHandler(_OnTroopsChanged);
		woundedTroops.PropertyChanged += new PropertyChangedEventHandler(_OnWoundedTroopsChanged);
	}

	[StringKey("D")]
	public string MapCellID
	{
		get { return mapCellId; }
		// Raises the change through _SetProperty, which takes the property name from the string
		// table rather than from nameof.
		set { _SetProperty(StringTable.igx(-474646479), ref mapCellId, value); }
	}
	[Singleton] private string mapCellId;

	[StringKey("G")]
	public Building[] BuildingsArray
	{
		// Each read returns a new array copy. The setter empties the list and refills it, and each
		// list change can fire CollectionChanged, which rebuilds the grids.
		get { return buildings.ToArray(); }
		set
		{
			buildings.Clear();
			if (value != null)
			{
				foreach (Building building in value)
				{
					// Parent is set on every building before AddRange, so handlers run by the add
					// already find each building linked to this city.
					building.Parent = this;
				}
				buildings.AddRange(value);
			}
		}
	}
	[Singleton] public ObservableList<Building> buildings = new ObservableList<Building>(
		nameof(buildings), true, true);

	[StringKey("H")]
	public Troop[] TroopsArray
	{
		// Unlike BuildingsArray, the setter gives troops no parent. A null value simply leaves the
		// list empty.
		get { return troops.ToArray(); }
		set
		{
			troops.Clear();
			if (value != null)
				troops.AddRange(value);
		}
	}
	[Singleton] public ObservableList<Troop> troops = new ObservableList<Troop>(
		nameof(troops), true, true);

	[StringKey("I")]
	public string Name
	{
		get { return name; }
		set { _SetProperty(StringTable.igx(-474622391), ref name, value); }
	}
	[Singleton] private string name;

	[StringKey("J")]
	public int Size
	{
		get { return size; }
		set
		{
			// Grid dimensions are Size + 12, so the grids are rebuilt after every assignment, even
			// when the value is unchanged.
			_SetProperty(StringTable.igx(-474678378), ref size, value);
			RebuildGrids();
		}
	}
	[Singleton] private int size;

	[StringKey("Q")]
	public DateTime LastTeleport
	{
		get { return lastTeleport; }
		set { _SetProperty(StringTable.igx(-474678163), ref lastTeleport, value); }
	}
	[Singleton] private DateTime lastTeleport;

	[StringKey("R")]
	public int[] DefenseStrategy
	{
		get { return defenseStrategy; }
		set { _SetProperty(StringTable.igx(-474678160), ref defenseStrategy, value); }
	}
	[Singleton] private int[] defenseStrategy;

	/// <summary>
	/// Marks a frame six cells thick along all four edges. GetStartIndex serves as the extent of
	/// the first index and GetEndIndex as the extent of the second. For a 32 by 32 grid, cells
	/// whose first or second index is 0..5 or 26..31 are set.
	/// </summary>
	public static void AttackLayout(BitGrid grid)
	{
		// Each pass l sets one line at distance l from each of the four edges, so six passes give
		// the thickness.
		for (int l = 0; l < 6; l++)
		{
			for (int k = 0; k < grid.GetEndIndex(); k++)
			{
				// left
				grid[l, k] = true;
				// right
				grid[grid.GetStartIndex() - l - 1, grid.GetEndIndex() - k - 1] = true;
			}
			for (int m = 0; m < grid.GetStartIndex(); m++)
			{
				// bottom
				grid[m, l] = true;
				// top
				grid[grid.GetStartIndex() - m - 1, grid.GetEndIndex() - l - 1] = true;
			}
		}
	}
	/// <summary>
	/// Marks a band four cells thick at offsets 6 to 9 from each edge, just inside the frame that
	/// AttackLayout sets. RebuildGrids applies it only to gridWithBorder.
	/// </summary>
	public static void DefenseLayout(BitGrid grid)
	{
		for (int y = 0; y < 4; y++)
		{
			for (int x = 0; x < grid.GetEndIndex(); x++)
			{
				// left
				grid[y + 6, x + 6] = true;
				// right
				grid[grid.GetStartIndex() - y - 1 - 6, grid.GetEndIndex() - x - 1 - 6] = true;
			}
			for (int z = 0; z < grid.GetStartIndex(); z++)
			{
				// bottom
				grid[z + 6, y + 6] = true;
				// top
				grid[grid.GetStartIndex() - z - 1 - 6, grid.GetEndIndex() - y - 1 - 6] = true;
			}
		}
	}

	[Singleton]
	public bool IsLayoutMode
	{
		// MergeLayout counts as layout mode too, so callers do not need to test both states.
		get { return state == CityState.Layout || state == CityState.MergeLayout; }
	}

	[Singleton] public bool IsMovingBuilding
	{
		get { return isMovingBuilding; }
		set { _SetProperty(nameof(IsMovingBuilding), ref isMovingBuilding, value); }
	}
	[Singleton] private bool isMovingBuilding;

	[Singleton]
	public Continent Continent
	{
		get
		{
			// An empty MapCellID means the city's own Id is the continent key. The lookup runs on
			// every read.
			WorldMap map = WorldMap.Current;
			string mapCellID = string.IsNullOrEmpty(MapCellID) ? Id : MapCellID;
			return map.GetContinentById(mapCellID);
		}
	}

	[Singleton]
	public Vector2 MapLocation
	{
		// Converts the tile coordinates into a world position through the continent on every read.
		get { return Continent.ToWorldPosition(new Vector2((float)PosX, (float)PosY)); }
	}

	[Singleton]
	public MapPoint MapPoint
	{
		get
		{
			return new MapPoint { mapService = Continent, X = PosX, Y = PosY };
		}
	}

	[Singleton]
	public long Crystal
	{
		get
		{
			// Outside Army mode, each read recomputes the sum from the buildings and the hall
			// loot, and may raise a change notification as a side effect.
			if (state == CityState.Army && army != null)
			{
				return army.Crystal;
			}
			else
			{
				return _GetResource(nameof(Crystal), 3, ref crystal);
			}
		}
		set
		{
			if (state == CityState.Army && army != null)
			{
				// Army resources are int, so the long value is narrowed here.
				army.Crystal = (int)value;
			}
			else
			{
				_SetResource(nameof(Crystal), 3, value, ref crystal);
			}
		}
	}
	[Singleton] private long crystal;

	[Singleton]
	public long CrystalAvailable
	{
		// The crystal the current plunder reserves is taken off the total. LockedCrystal is 0
		// unless an attack is active.
		get { return Crystal - LockedCrystal; }
	}

	[Singleton]
	public long Mithril
	{
		get
		{
			if (state == CityState.Army && army != null)
			{
				return army.Mithril;
			}
			else
			{
				return _GetResource(nameof(Mithril), 4, ref mithril);
			}
		}
		set
		{
			if (state == CityState.Army && army != null)
			{
				army.Mithril = (int)value;
			}
			else
			{
				_SetResource(nameof(Mithril), 4, value, ref mithril);
			}
		}
	}
	[Singleton] private long mithril;

	[Singleton] public long MithrilAvailable
	{
		get { return Mithril - LockedMithril; }
	}

	[Singleton]
	public long Gold
	{
		get
		{
			if (state == CityState.Army && army != null)
			{
				return army.Gold;
			}
			else
			{
				return _GetResource(nameof(Gold), 18, ref gold);
			}
		}
		set
		{
			if (state == CityState.Army && army != null)
			{
				army.Gold = (int)value;
			}
			else
			{
				_SetResource(nameof(Gold), 18, value, ref gold);
			}
		}
	}
	[Singleton] private long gold;

	[Singleton] public long GoldAvailable
	{
		get { return Gold - LockedGold; }
	}

	/// <summary>
	/// Sums Inventory over built buildings (Level &gt; 0) of type cap, then adds the CityHall loot
	/// for 3, 4 or 18. When targets is given, it also collects the contributing buildings for
	/// _SetResource. Example: two type-3 buildings holding 100 and 50 plus hall loot crystal 20
	/// give 170.
	/// </summary>
	private long _GetResource(int cap, List<Building> targets = null)
	{
		long amount = 0;
		for (int i = 0; i < buildings.Count; ++i)
		{
			if (buildings[i].Level > 0 && buildings[i].BuildingType == cap)
			{
				amount += buildings[i].Inventory;
				if (targets != null)
				{
					targets.Add(buildings[i]);
				}
			}
		}
		// Loot is counted only for the three resource types. Any other cap gets only building
		// inventory.
		if (CityHall != null && CityHall.Loot != null)
		{
			switch (cap)
			{
				case 3:
					amount += CityHall.Loot.Crystal; break;
				case 4:
					amount += CityHall.Loot.Mithril; break;
				case 18:
					amount += CityHall.Loot.Gold; break;
			}
		}
		return amount;
	}
	/// <summary>
	/// Moves CityHall loot into storage buildings for each resource whose storage has room, then
	/// reports the collection to the server once.
	/// </summary>
	private void _CollectResources()
	{
		Building cityHall = CityHall;
		if (cityHall != null && cityHall.Loot != null)
		{
			bool changed = false;
			BeginUpdate();

			if (cityHall.Loot.Crystal > 0 && CrystalStorageAvailable > 0)
			{
				// The loot is zeroed before the add, so the Crystal getter no longer includes it
				// and returns only building inventory. Adding the old loot back therefore requests
				// the same total, and _SetResource pours it into the buildings, returning whatever
				// does not fit to the loot.
				long changing = cityHall.Loot.Crystal;
				cityHall.Loot.Crystal = 0;
				Crystal += changing;
				changed = true;
			}
			if (cityHall.Loot.Mithril > 0 && MithrilStorageAvailable > 0)
			{
				long changing = cityHall.Loot.Mithril;
				cityHall.Loot.Mithril = 0;
				Mithril += changing;
				changed = true;
			}
			if (cityHall.Loot.Gold > 0 && GoldStorageAvailable > 0)
			{
				long changing = cityHall.Loot.Gold;
				cityHall.Loot.Gold = 0;
				Gold += changing;
				changed = true;
			}

			EndUpdate();
			if (changed)
			{
				// The command is sent only when at least one resource moved, followed by a dialog
				// flush.
				UserBatchCommand.Execute(233, new BattleReportData { Name = Id }, ServerClock.GetServerNow());
				DialogManager.GetInstance().Flush();
			}
		}
	}
	/// <summary>
	/// Recomputes all three cached totals after battle damage has changed building inventories,
	/// raising changes where they differ.
	/// </summary>
	private void _ResetResource()
	{
		_GetResource(nameof(Crystal), 3, ref crystal);
		_GetResource(nameof(Mithril), 4, ref mithril);
		_GetResource(nameof(Gold), 18, ref gold);
	}
	/// <summary>
	/// Wraps the raw sum with change tracking. A cache of 0 is treated as unseeded and filled
	/// silently, so the first nonzero total raises nothing. A later difference notifies the
	/// property and refreshes every building's next-level readiness.
	/// </summary>
	private long _GetResource(string propName, int cap, ref long oldValue)
	{
		long newValue = _GetResource(cap, null);
		if (oldValue == 0)
		{
			oldValue = newValue;
		}
		else if (oldValue != newValue)
		{
			_SetProperty(propName, ref oldValue, newValue);
			_InvalidateBuildings();
		}
		return newValue;
	}
	/// <summary>
	/// Sets a resource total by changing where it is stored. It starts from the current total
	/// (inventory plus loot), lowers the loot first when reducing, then spreads the rest over the
	/// contributing buildings in rounds. Each building is clamped between 0 and its ceiling, and
	/// any surplus when raising goes to the hall loot. The new total is then stored and notified.
	/// </summary>
	private long _SetResource(string propName, int cap, long value, ref long oldValue)
	{
		List<Building> buildingsAffected = new List<Building>();
		long newValue = _GetResource(cap, buildingsAffected);

		// apply loot
		if (CityHall != null)
		{
			if (CityHall.Loot == null)
			{
				// The loot object is created here, so the surplus step at the end can add to it
				// without a null check.
				CityHall.Loot = new ResourceLoot();
			}

			// Example of a reduction: the total is 170 with hall loot 20, and value is 150. The
			// change is min(20, 20), so the loot drops to 0, newValue becomes 150, and the
			// building loop does nothing.
			if (value < newValue)
			{
				switch (cap)
				{
					case 3:
						if (CityHall.Loot.Crystal > 0)
						{
							long changing = Math.Min(CityHall.Loot.Crystal, newValue - value);
							CityHall.Loot.Crystal -= changing;
							newValue -= changing;
						}
						break;
					case 4:
						if (CityHall.Loot.Mithril > 0)
						{
							long changing = Math.Min(CityHall.Loot.Mithril, newValue - value);
							CityHall.Loot.Mithril -= changing;
							newValue -= changing;
						}
						break;
					case 18:
						if (CityHall.Loot.Gold > 0)
						{
							long changing = Math.Min(CityHall.Loot.Gold, newValue - value);
							CityHall.Loot.Gold -= changing;
							newValue -= changing;
						}
						break;
				}
			}
		}

		// apply building inventory
		while (value != newValue && buildingsAffected.Count > 0)
		{
			// calculate the next increase or decrease inventory amount for each iteration
			long change = (value - newValue) / buildingsAffected.Count;
			// Integer division rounds to zero once the gap is smaller than the number of
			// buildings. Forcing a step of plus or minus 1 keeps the loop moving. Example: a gap
			// of +3 over two buildings gives +1 each, then 1/2 = 0 becomes +1, which the first
			// building takes to close the gap.
			if (change == 0)
			{
				change = value > newValue ? 1 : -1;
			}

			// iterate all affected buildings
			for (int i = 0; i < buildingsAffected.Count && value != newValue;)
			{
				Building building = buildingsAffected[i];
				// The CreatedAt value of the building's Info acts as that building's inventory
				// ceiling here and in _GetResourceStorage.
				MapObjectData info = building.Info;
				if (change > 0)
				{
					// increase one for all affected buildings
					if (building.Inventory + change <= info.CreatedAt)
					{
						building.Inventory += change;
						newValue += change;
					}
					else
					{
						// Only the room left up to the ceiling is added, and the building is
						// filled exactly to it.
						newValue += info.CreatedAt - building.Inventory;
						building.Inventory = info.CreatedAt;
					}

					// Full buildings leave the list, so later rounds split the rest among the
					// others. The outer loop ends when the target is met or no building can take
					// more.
					if (building.Inventory < info.CreatedAt)
					{
						++i;
					}
					else
					{
						buildingsAffected.RemoveAt(i);
					}
				}
				else
				{
					// decrease one for all affected buildings
					if (building.Inventory > 0)
					{
						if (building.Inventory + change >= 0)
						{
							building.Inventory += change;
							newValue += change;
						}
						else
						{
							// Only what the building still holds is taken, so inventory never goes
							// below 0.
							newValue -= building.Inventory;
							building.Inventory = 0;
						}
					}

					if (building.Inventory > 0)
					{
						++i;
					}
					else
					{
						buildingsAffected.RemoveAt(i);
					}
				}
			}
		}

		// apply loot
		if (CityHall != null && value > newValue)
		{
			switch (cap)
			{
				case 3:
					CityHall.Loot.Crystal += value - newValue;
					newValue = value;
					break;
				case 4:
					CityHall.Loot.Mithril += value - newValue;
					newValue = value;
					break;
				case 18:
					CityHall.Loot.Gold += value - newValue;
					newValue = value;
					break;
			}
		}

		// Stores the final total, refreshes readiness and recomputes the matching storage-full
		// flag, since the free space has changed.
		_SetProperty(propName, ref oldValue, newValue);
		_InvalidateBuildings();

		switch (cap)
		{
			case 3:
				_UpdateStorageState();
				break;
			case 4:
				_UpdateStorageMithrilState();
				break;
			case 18:
				_UpdateStorageGoldState();
				break;
		}

		return newValue;
	}

	[Singleton] public long TotalTroopCount
	{
		get
		{
			// Each read recounts the units, stores the result and raises a change when it differs.
			_InvalidateTroopCount();
			return totalCount;
		}
	}
	[Singleton] private long totalCount;
	private void _InvalidateTroopCount()
	{
		_SetProperty(nameof(TotalTroopCount), ref totalCount, Troop.CalculateUnitCount((IList<Troop>)troops));
	}
	[Singleton] public long TotalTroopSpace
	{
		// Space is computed by Troop.CalculateUnitSpace with this city passed in, and is not
		// cached.
		get { return Troop.CalculateUnitSpace(troops, this); }
	}
	/// <summary>
	/// Sums Info.Duration of every type-7 building at any level or state.
	/// </summary>
	[Singleton] public long TotalTroopCapacity
	{
		get
		{
			long total = 0;
			for (int i = 0; i < buildings.Count; i++)
			{
				if (buildings[i].BuildingType == 7)
				{
					total += buildings[i].Info.Duration;
				}
			}
			return total;
		}
	}
	/// <summary>
	/// Starts from capacity minus the player's AvailableTroopSpace. While the remainder is
	/// positive, it subtracts each building's space in training, with the last subtraction
	/// unclamped. Example: 100 − 80 = 20, then buildings training 15 and 10 give 5 and then −5,
	/// which is returned.
	/// </summary>
	[Singleton] public long AvailableTroopCapacity
	{
		get
		{
			long left = TotalTroopCapacity - Player.Current.AvailableTroopSpace;
			if (left > 0)
			{
				// The loop body is empty. The increment clause does the subtraction before moving
				// to the next index.
				for (int i = 0; i < buildings.Count && left > 0;
					left -= buildings[i].TotalTroopsSpaceInTraining, ++i) ;
			}
			return left;
		}
	}
	/// <summary>
	/// Taken from the first type-9 building only, at any level. It is 0 when there is none.
	/// </summary>
	[Singleton] public long MaxArmySize
	{
		get
		{
			long total = 0;
			for (int i = 0; i < buildings.Count; i++)
			{
				if (buildings[i].BuildingType == 9)
				{
					total = buildings[i].Info.CreatedAt;
					break;
				}
			}
			return total;
		}
	}

	/// <summary>
	/// Read from the same first type-9 building as MaxArmySize, using Info.UpdatedAt instead.
	/// </summary>
	[Singleton] public long MaxMarchQueue
	{
		get
		{
			long total = 0;
			for (int i = 0; i < buildings.Count; i++)
			{
				if (buildings[i].BuildingType == 9)
				{
					total = buildings[i].Info.UpdatedAt;
					break;
				}
			}
			return total;
		}
	}

	[Singleton] public long TotalWoundedTroop
	{
		get
		{
			// Same recount-on-read pattern as TotalTroopCount, applied to woundedTroops.
			_InvalidateWoundedTroopCount();
			return woundedTroopTotal;
		}
	}
	[Singleton] private long woundedTroopTotal;
	private void _InvalidateWoundedTroopCount()
	{
		_SetProperty(nameof(TotalWoundedTroop), ref woundedTroopTotal, 
			Troop.CalculateUnitCount((IList<Troop>)woundedTroops));
	}
	[Singleton] public long TotalWoundedTroopSpace
	{
		get { return Troop.CalculateUnitSpace(woundedTroops, this); }
	}

	/// <summary>
	/// Counts the units held in the Troops lists of every type-62 building.
	/// </summary>
	[Singleton] public long TotalStationedSkeletion
	{
		get
		{
			long total = 0;
			for (int i = 0; i < buildings.Count; i++)
			{
				if (buildings[i].BuildingType == 62)
				{
					total += Troop.CalculateUnitCount((IList<Troop>)buildings[i].Troops);
				}
			}
			return total;
		}
	}
	
	/// <summary>
	/// Sums Info.CreatedAt across type-62 buildings, matching the buildings TotalStationedSkeletion
	/// counts.
	/// </summary>
	[Singleton] public long FortressSkeletonCap
	{
		get
		{
			long total = 0;
			for (int i = 0; i < buildings.Count; i++)
			{
				if (buildings[i].BuildingType == 62)
				{
					total += buildings[i].Info.CreatedAt;
				}
			}
			return total;
		}
	}

	[Singleton]
	public string DisplayName
	{
		get
		{
			// An empty or null name falls back to one of two localized defaults, chosen by Kind.
			if (string.IsNullOrEmpty(name))
			{
				if (Kind == 0)
				{
					return Localization.Get("undeley city");
				}
				else
				{
					return Localization.Get("undeley city new");
				}
			}
			else
			{
				return name;
			}
		}
	}

	[StringKey("K")]
	public int Background
	{
		get { return background; }
		set { _SetProperty(nameof(Background), ref background, value); }
	}
	[Singleton] private int background;

	[StringKey("L")]
	public DateTime RecoverStart
	{
		get { return recoverStart; }
		set { _SetProperty(nameof(RecoverStart), ref recoverStart, value); }
	}
	[Singleton]
	private DateTime recoverStart;

	[StringKey("M")]
	public float RecoverRate
	{
		get { return recoverRate; }
		set { _SetProperty(nameof(RecoverRate), ref recoverRate, value); }
	}
	[Singleton]
	private float recoverRate;

	[StringKey("N")] public Army[] armies;

	[StringKey("O")]
	public Troop[] WoundedTroopsArray
	{
		get { return woundedTroops.ToArray(); }
		set
		{
			woundedTroops.Clear();
			if (value != null)
				woundedTroops.AddRange(value);
		}
	}
	[Singleton] public ObservableList<Troop> woundedTroops =
		new ObservableList<Troop>(nameof(woundedTroops), true, true);

	[StringKey("P")]
	public int BattleGroupSize
	{
		get { return battleGroupSize; }
		set { _SetProperty(nameof(BattleGroupSize), ref battleGroupSize, value); }
	}
	[Singleton] private int battleGroupSize;

	/// <summary>
	/// Half the grid extents. Adding these offsets turns a centred city coordinate into a grid
	/// index. Example: Size 20 gives a 32-cell grid and an offset of 16, so −16 maps to index 0.
	/// </summary>
	[Singleton] public int ViewOffsetX
	{
		get { return grid.GetStartIndex() / 2; }
	}
	[Singleton] public int ViewOffsetY
	{
		get { return grid.GetEndIndex() / 2; }
	}
	/// <summary>
	/// A rectangle in centred coordinates that buildings must fit inside. Example: Size 20 gives X
	/// = Y = −10 + 4 = −6, Width 17 and Height 13.
	/// </summary>
	[Singleton]
	public Rectangle ViewRect
	{
		get
		{
			return new Rectangle
			{
				X = Size / -2 + 4,
				Y = Size / -2 + 4,
				Width = Size - 4 + 1,
				Height = Size - 8 + 1
			};
		}
	}
	[Singleton]
	public Building CityHall
	{
		get { return cityHall; }
	}
	[Singleton] private Building cityHall;

	/// <summary>
	/// Holds the building footprints plus the AttackLayout frame. GridWithBorder holds wider
	/// footprints plus both layouts.
	/// </summary>
	[Singleton] public IPathRoute Grid { get { return grid; } }
	[Singleton] private BitGrid grid;
	/// <summary>
	/// Adds the view offset to move the centred point into grid indices. Any nonzero cell counts as
	/// occupied.
	/// </summary>
	public bool IsOccupied(Point position)
	{
		return grid.CellValue((int)(position.X + ViewOffsetX), (int)(position.Y + ViewOffsetX)) != 0;
	}
	[Singleton] public IPathRoute GridWithBorder { get { return gridWithBorder; } }
	[Singleton] private BitGrid gridWithBorder;

	[Singleton]
	public bool IsArmy
	{
		get { return Kind == 1; }
	}
	/// <summary>
	/// Army and Remote modes use the army's gold load. Otherwise the capacity is summed from built
	/// type-18 buildings, with change tracking.
	/// </summary>
	[Singleton] public long GoldStorage
	{
		get
		{
			if ((state == CityState.Army || state == CityState.Remote)
				&& army != null)
			{
				return army.GetArmyGoldLoad(this);
			}
			else
			{
				return _GetResourceStorage(nameof(GoldStorage), 18, ref goldStorage);
			}
		}
	}
	[Singleton] private long goldStorage;

	[Singleton] public long GoldStorageAvailable
	{
		get
		{
			// The army's free space is its load minus the gold it carries, never below 0.
			if ((state == CityState.Army || state == CityState.Remote)
				&& army != null)
			{
				return Math.Max(0, GoldStorage - army.Gold);
			}
			else
			{
				return _GetResourceCapacityAvailable(18);
			}
		}
	}

	[Singleton] public long GoldStorageProtected
	{
		get { return _GetResourceProtected(18); }
	}

	[Singleton] public long GoldProductionRate
	{
		get { return _GetResourceProductionRate(0); }
	}

	[Singleton] public bool IsGoldStorageFull
	{
		get { return _UpdateStorageGoldState(); }
	}
	/// <summary>
	/// Recomputed and notified on every read of IsGoldStorageFull. Only an exact 0 of free space
	/// counts as full.
	/// </summary>
	private bool _UpdateStorageGoldState()
	{
		_SetProperty(nameof(IsGoldStorageFull), ref isGoldFull, GoldStorageAvailable == 0);
		return isGoldFull;
	}
	[Singleton] private bool isGoldFull;

	[Singleton] public long CrystalStorage
	{
		get
		{
			if ((state == CityState.Army || state == CityState.Remote)
				&& army != null)
			{
				// Crystal and Mithril both use GetArmyResourceLoad in army modes, while gold uses
				// the separate gold load.
				return army.GetArmyResourceLoad(this);
			}
			else
			{
				return _GetResourceStorage(nameof(CrystalStorage), 3, ref crystalStorage);
			}
		}
	}
	[Singleton] private long crystalStorage;

	[Singleton] public long CrystalStorageAvailable
	{
		get
		{
			if ((state == CityState.Army || state == CityState.Remote)
				&& army != null)
			{
				return Math.Max(0, CrystalStorage - army.Crystal);
			}
			else
			{
				return _GetResourceCapacityAvailable(3);
			}
		}
	}

	[Singleton] public long CrystalStorageProtected
	{
		get { return _GetResourceProtected(3); }
	}

	[Singleton] public long CrystalProductionRate
	{
		get { return _GetResourceProductionRate(1); }
	}

	[Singleton] public bool IsCrystalStorageFull
	{
		get { return _UpdateStorageState(); }
	}
	/// <summary>
	/// Same pattern as the gold flag, for crystal. _SetResource and _GetResourceStorage also call
	/// it after changes.
	/// </summary>
	private bool _UpdateStorageState()
	{
		_SetProperty(nameof(IsCrystalStorageFull), ref isCrystalFull, CrystalStorageAvailable == 0);
		return isCrystalFull;
	}
	[Singleton] private bool isCrystalFull;

	[Singleton] public long MithrilStorage
	{
		get
		{
			if ((state == CityState.Army || state == CityState.Remote)
				&& army != null)
			{
				return army.GetArmyResourceLoad(this);
			}
			else
			{
				return _GetResourceStorage(nameof(MithrilStorage), 4, ref mithrilStorage);
			}
		}
	}
	[Singleton] private long mithrilStorage;

	[Singleton] public long MithrilStorageAvailable
	{
		get
		{
			if ((state == CityState.Army || state == CityState.Remote)
				&& army != null)
			{
				return Math.Max(0, MithrilStorage - army.Mithril);
			}
			else
			{
				return _GetResourceCapacityAvailable(4);
			}
		}
	}

	[Singleton] public long MithrilStorageProtected
	{
		get { return _GetResourceProtected(4); }
	}

	[Singleton] public long MithrilProductionRate
	{
		get { return _GetResourceProductionRate(2); }
	}

	[Singleton] public bool IsMithrilStorageFull
	{
		get { return _UpdateStorageMithrilState(); }
	}
	private bool _UpdateStorageMithrilState()
	{
		_SetProperty(nameof(IsMithrilStorageFull), ref isMithrilFull, MithrilStorageAvailable == 0);
		return isMithrilFull;
	}
	[Singleton] private bool isMithrilFull;

	/// <summary>
	/// Only types 3, 4 and 18 have a cached capacity, so other building types leave the caches
	/// untouched.
	/// </summary>
	private void _InvalidateStorage(Building b)
	{
		switch (b.BuildingType)
		{
			case 3:
				_GetResourceStorage(nameof(CrystalStorage), 3, ref crystalStorage);
				break;
			case 4:
				_GetResourceStorage(nameof(MithrilStorage), 4, ref mithrilStorage);
				break;
			case 18:
				_GetResourceStorage(nameof(GoldStorage), 18, ref goldStorage);
				break;
		}
	}
	/// <summary>
	/// Capacity is the sum of Info.CreatedAt over built buildings of the type, with the same silent
	/// seeding of a 0 cache as _GetResource. The full flag is refreshed every time, because
	/// capacity changes free space.
	/// </summary>
	private long _GetResourceStorage(string propName, int buildingType, ref long oldValue)
	{
		long newValue = 0;
		for (int i = 0; i < buildings.Count; ++i)
		{
			if (buildings[i].Level > 0 && buildings[i].BuildingType == buildingType)
			{
				newValue += buildings[i].Info.CreatedAt;
			}
		}
		if (oldValue == 0)
		{
			oldValue = newValue;
		}
		else if (oldValue != newValue)
		{
			_SetProperty(propName, ref oldValue, newValue);
		}

		switch (buildingType)
		{
			case 3:
				_UpdateStorageState(); break;
			case 4:
				_UpdateStorageMithrilState(); break;
			case 18:
				_UpdateStorageGoldState(); break;
		}
		return newValue;
	}
	/// <summary>
	/// Each building's free space is clamped at 0, so an overfull building does not cancel
	/// another's room. Example: holdings 120 of 100 and 30 of 50 give 0 + 20 = 20.
	/// </summary>
	private long _GetResourceCapacityAvailable(int buildingType)
	{
		long value = 0;
		for (int i = 0; i < buildings.Count; ++i)
		{
			if (buildings[i].Level > 0 && buildings[i].BuildingType == buildingType)
			{
				value += Math.Max(0, buildings[i].EffectiveCapacity - buildings[i].Inventory);
			}
		}
		return value;
	}
	/// <summary>
	/// Sums Info.Duration over built buildings of the type. Negative values are clamped to 0.
	/// </summary>
	private long _GetResourceProtected(int buildingType)
	{
		long value = 0;
		for (int i = 0; i < buildings.Count; ++i)
		{
			if (buildings[i].Level > 0 && buildings[i].BuildingType == buildingType)
			{
				value += Math.Max(0, buildings[i].Info.Duration);
			}
		}
		return value;
	}
	/// <summary>
	/// Sums Info.UpdatedAt over built buildings of the given type, clamped like the protected
	/// amount.
	/// </summary>
	private long _GetResourceProductionRate(int buildingType)
	{
		long value = 0;
		for (int i = 0; i < buildings.Count; ++i)
		{
			if (buildings[i].Level > 0 && buildings[i].BuildingType == buildingType)
			{
				value += Math.Max(0, buildings[i].Info.UpdatedAt);
			}
		}
		return value;
	}

	[Singleton] public Building SelectedBuilding
	{
		get { return selectedBuilding; }
		set
		{
			// The setter notifies even when the value is unchanged, then recomputes
			// HasPendingBuilding. The selected building can be pending before it is in the list.
			selectedBuilding = value;
			_NotifyPropertyChanged(nameof(SelectedBuilding));

			_UpdateHasPendingBuilding();
		}
	}
	[Singleton] private Building selectedBuilding;

	[Singleton] public bool HasPendingBuilding
	{
		get { return _UpdateHasPendingBuilding(); }
	}

	/// <summary>
	/// A pending building is one in State −1: the selection or any listed building. The property
	/// change is raised only when the result flips.
	/// </summary>
	private bool _UpdateHasPendingBuilding()
	{
		bool has = false;
		if (SelectedBuilding != null && SelectedBuilding.State == -1)
		{
			has = true;
		}
		else
		{
			for (int i = 0; i < buildings.Count; ++i)
			{
				if (buildings[i].State == -1)
				{
					has = true;
					break;
				}
			}
		}

		if (has != hasPending)
		{
			_SetProperty(nameof(HasPendingBuilding), ref hasPending, has);
		}
		return has;
	}
	[Singleton] private bool hasPending;

	[Singleton] public long LockedCrystal
	{
		get
		{
			// Locks the plunder amounts only while the attack window is active.
			return IsUnderAttack
				&& plunder != null ? plunder.Crystal : 0;
		}
	}

	[Singleton] public long LockedMithril
	{
		get
		{
			return IsUnderAttack
				&& plunder != null ? plunder.Mithril : 0;
		}
	}

	[Singleton] public long LockedGold
	{
		get
		{
			return IsUnderAttack
				&& plunder != null ? plunder.Gold : 0;
		}
	}

	/// <summary>
	/// Stores the attack time and plunder, then recomputes the flag so listeners see the new state
	/// at once.
	/// </summary>
	public void InvalidateAttack(DateTime attacked, ResourceLoot plunder)
	{
		this.attacked = attacked;
		this.plunder = plunder;
		_InvalidateAttack();
	}
	[Singleton] private DateTime attacked;
	[Singleton] private ResourceLoot plunder;
	[Singleton] public bool IsUnderAttack
	{
		get { return _InvalidateAttack(); }
	}
	/// <summary>
	/// True while the attack time plus ToastDurationSeconds is later than server now. Example: an
	/// attack at time t with a setting of 30 stays active until t + 30 seconds.
	/// </summary>
	private bool _InvalidateAttack()
	{
		_SetProperty(nameof(IsUnderAttack), ref underAttack,
			attacked.AddSeconds(GameSettings2.Current.ToastDurationSeconds) > ServerClock.GetServerNow());
		return underAttack;
	}
	[Singleton] private bool underAttack;

	public bool IsUnderAttackOrInvasion
	{
		get { return IsUnderAttack || (Player.Current != null && Player.Current.Report.IsCityUnderAttack(this)); }
	}
	[Singleton]
	public DateTime LastSpy
	{
		get { return lastSpy; }
		set { lastSpy = value; _InvalidateSpy(); }
	}
	[Singleton] private DateTime lastSpy;
	[Singleton]
	public bool IsUnderSpy
	{
		get { return _InvalidateSpy(); }
	}
	/// <summary>
	/// The setting is added as minutes to the last spy time, and the flag is recomputed and
	/// notified on each read.
	/// </summary>
	private bool _InvalidateSpy()
	{
		_SetProperty(nameof(IsUnderSpy), ref underSpy,
			lastSpy.AddMinutes(GameSettings2.Current.PanelFadeSeconds) > ServerClock.GetServerNow());
		return underSpy;
	}
	[Singleton] private bool underSpy;
	[Singleton]
	public bool IsUnderShield
	{
		get { return _InvalidateShield(); }
	}
	/// <summary>
	/// True only in Normal state while the player has buff 0 active at server now.
	/// </summary>
	private bool _InvalidateShield()
	{
		_SetProperty(nameof(IsUnderShield), ref underShield,
			(state == CityState.Normal && Player.Current.IsBuffActive(0, ServerClock.GetServerNow())));
		return underShield;
	}
	[Singleton] private bool underShield;

	[Singleton]
	public int BuilderCount
	{
		// Counts type-56 buildings that are not pending.
		get { return CountActiveBuildings(56); }
	}

	[Singleton]
	public int AvailableBuilderCount
	{
		// The local named available counts work that occupies a builder: buildings in State 0 or
		// 2, plus working type-10 buildings in State 1. The result is BuilderCount minus that,
		// never below 0.
		get
		{
			int available = 0;
			for (int i = 0; i < buildings.Count; ++i)
			{
				long buildingState = buildings[i].State;
				if (buildingState == 0 || buildingState == 2)
				{
					++available;
				}
				else if (buildingState == 1)
				{
					if (buildings[i].IsWorking && buildings[i].BuildingType == 10)
					{
						++available;
					}
				}
			}
			return Math.Max(0, BuilderCount - available);
		}
	}

	[Singleton]
	public int SageCount
	{
		get { return CountActiveBuildings(57); }
	}

	[Singleton]
	public int AvailableSageCount
	{
		get
		{
			int available = 0;
			// Outside Normal state this is always 0. In Normal state, each type-7 or type-17
			// building with troops in training holds one sage.
			if (state == CityState.Normal)
			{
				int sageInUse = 0;
				for (int i = 0; i < buildings.Count; ++i)
				{
					long type = buildings[i].BuildingType;
					if (type == 7 || type == 17)
					{
						if (buildings[i].TotalTroopsInTraining > 0)
						{
							++sageInUse;
						}
					}
				}
				available = Math.Max(0, SageCount - sageInUse);
			}
			return available;
		}
	}

	[Singleton]
	public int NextBuilderCost
	{
		get
		{
			int cost = -1;
			int count = BuilderCount;
			// Indexes the cost table by the current builder count, using the last entry once the
			// count reaches the end. Example: a table of length 3 and a count of 5 give the entry
			// at index 2.
			if (count < GameSettings2.Current.PopupDelays.Length)
			{
				cost = GameSettings2.Current.PopupDelays[count];
			}
			else
			{
				cost = GameSettings2.Current.PopupDelays[GameSettings2.Current.PopupDelays.Length - 1];
			}
			return cost;
		}
	}

	[Singleton]
	public int NextSageCost
	{
		get
		{
			int cost = -1;
			int count = SageCount;
			// Same clamped lookup as NextBuilderCost, by sage count.
			if (count < GameSettings2.Current.ScrollStepSizes.Length)
			{
				cost = GameSettings2.Current.ScrollStepSizes[count];
			}
			else
			{
				cost = GameSettings2.Current.ScrollStepSizes[GameSettings2.Current.ScrollStepSizes.Length - 1];
			}
			return cost;
		}
	}

	[Singleton] public int ResourceBuildingSpace
	{
		// The hall level value under key 1 is the allowance, minus the space units (not the count)
		// used by kind-1 buildings. CheckBuildingLimit uses the same keys 1, 11 and 30.
		get { return CityHall.Info.GetLevelValue(1) - CountBuildingsOfKind(1); }
	}

	[Singleton] public int DefenseBuildingSpace
	{
		get { return CityHall.Info.GetLevelValue(11) - CountBuildingsOfKind(2); }
	}

	[Singleton] public int DecorationBuildingSpace
	{
		get { return CityHall.Info.GetLevelValue(30) - CountBuildingsOfKind(4); }
	}

	/// <summary>
	/// Tries the sources in a fixed order and returns null when none is available.
	/// </summary>
	public UnitData GetTile(int id, int level = 0)
	{
		UnitData unit = null;
		if (cityStorage != null)
		{
			unit = cityStorage.GetTile(id, level);
		}
		else if (Player.Current != null)
		{
			unit = Player.Current.GetTile(id, level);
		}
		else if (LevelTable2.Current != null)
		{
			unit = LevelTable2.Current.GetLevel(id, level);
		}
		return unit;
	}

	/// <summary>
	/// Returns null when neither troopSource nor FormationTable.Current exists, so callers that
	/// dereference the result need one of them.
	/// </summary>
	public MapObjectData GetCell(long type, long level)
	{
		MapObjectData info = null;
		if (troopSource != null)
		{
			info = troopSource.GetCell(type, level);
		}
		else if (FormationTable.Current != null)
		{
			info = FormationTable.Current.GetCell(type, level);
		}
		return info;
	}

	public int GetCellIndex(long type)
	{
		// Falls back to 0 when no source is available.
		int index = 0;
		if (troopSource != null)
		{
			index = troopSource.GetCellIndex(type);
		}
		else if (FormationTable.Current != null)
		{
			index = FormationTable.Current.GetCellIndex(type);
		}
		return index;
	}

	[Singleton] public long TroopsInTraining
	{
		get
		{
			long amount = 0;
			for (int i = 0; i < buildings.Count; ++i)
			{
				long type = buildings[i].BuildingType;
				// Types 7 and 8 count as training buildings here, while TroopsInHealing counts
				// type 17 on the same TotalTroopsInTraining measure.
				if (type == 7 || type == 8)
				{
					amount += buildings[i].TotalTroopsInTraining;
				}
			}
			return amount;
		}
	}

	[Singleton] public long TroopsInHealing
	{
		get
		{
			long amount = 0;
			for (int i = 0; i < buildings.Count; ++i)
			{
				long type = buildings[i].BuildingType;
				if (type == 17)
				{
					amount += buildings[i].TotalTroopsInTraining;
				}
			}
			return amount;
		}
	}

	[Singleton] public long ProtectedTroopsCapacity
	{
		get
		{
			long amount = 0;
			for (int i = 0; i < buildings.Count; ++i)
			{
				long type = buildings[i].BuildingType;
				if (type == 17)
				{
					// The capacity is the Info.Sprite.MinimumLevel of each type-17 building,
					// summed.
					amount += buildings[i].Info.Sprite.MinimumLevel;
				}
			}
			return amount;
		}
	}

	[Singleton] public bool IsTeleportAvailable
	{
		get
		{
			// Teleport is allowed once LastTeleport plus ShopRefreshLimit seconds is not after
			// server now.
			return LastTeleport.AddSeconds(GameSettings2.Current.ShopRefreshLimit)
				<= ServerClock.GetServerNow();
		}
	}

	[Singleton] public float RemainingTeleportCooldown
	{
		get
		{
			float result = 0f;
			if (!IsTeleportAvailable)
			{
				// Seconds left until that moment. It is 0 when teleport is already available.
				result = (float)(LastTeleport.AddSeconds(GameSettings2.Current.ShopRefreshLimit)
					- ServerClock.GetServerNow()).TotalSeconds;
			}
			return result;
		}
	}

	public void RegisterMovingCity(BuildingHandler callback)
	{
		onMoving.Register(callback);
	}
	public void UnregisterMovingCity(BuildingHandler callback)
	{
		onMoving.Unregister(callback);
	}
	public void RegisterTroopChanged(TroopsAddedHandler callback)
	{
		onTroopChanged.Register(callback);
	}
	public void UnregisterTroopChanged(TroopsAddedHandler callback)
	{
		onTroopChanged.Unregister(callback);
	}
	public void RegisterLayoutChanged(EventHandler callback)
	{
		onLayoutChanged.Register(callback);
	}
	public void UnregisterLayoutChanged(EventHandler callback)
	{
		onLayoutChanged.Unregister(callback);
	}
	public void RegisterUpgrading(BuildingUpgradedHandler callback)
	{
		onUpgrading.Register(callback);
	}
	public void UnregisterUpgrading(BuildingUpgradedHandler callback)
	{
		onUpgrading.Unregister(callback);
	}
	public void RegisterTechChanged(TechChangedHandler callback)
	{
		onTechChanged.Register(callback);
	}
	public void UnregisterTechChanged(TechChangedHandler callback)
	{
		onTechChanged.Unregister(callback);
	}
	public void RegisterStateChanged(ValueCallback<Building> callback)
	{
		onStateChanged.Register(callback);
	}
	public void UnregisterStateChanged(ValueCallback<Building> callback)
	{
		onStateChanged.Unregister(callback);
	}

	[Singleton]
	public bool IsProcessingBattleLoss
	{
		get { return processBattleLoss; }
	}
	[Singleton] private bool processBattleLoss;

	/// <summary>
	/// Counts type-7 and type-8 buildings whose troop boost is not active at the given time.
	/// </summary>
	public int CountUnboostedBarracks(DateTime now)
	{
		int count = 0;
		for (int i = 0; i < buildings.Count; ++i)
		{
			long type = buildings[i].BuildingType;
			if (type == 7 || type == 8)
			{
				if (!buildings[i].IsTroopBoostActive(now))
				{
					++count;
				}
			}
		}
		return count;
	}

	public int BarrackBoostCostTotal(DateTime now)
	{
		// The count times the per-building cost, which BarrackBoostCost may compute dynamically.
		return CountUnboostedBarracks(now) * BarrackBoostCost;
	}

	/// <summary>
	/// Sums Info.Height of built buildings. Building inventory itself is not read here.
	/// </summary>
	public long GetTotalInventory()
	{
		long total = 0;
		for (int i = 0; i < buildings.Count; i++)
		{
			if (buildings[i].Level > 0)
			{
				total += buildings[i].Info.Height;
			}
		}
		return total;
	}

	/// <summary>
	/// Merges the Loot of every building, not only the CityHall, into a new object.
	/// </summary>
	public ResourceLoot GetTotalLoot()
	{
		ResourceLoot loot = new ResourceLoot();
		for (int i = 0; i < buildings.Count; i++)
		{
			loot.Increase(buildings[i].Loot);
		}
		return loot;
	}

	/// <summary>
	/// Sums space units (Sprite.MinimumLevel) rather than building count, so one building can use several
	/// slots.
	/// </summary>
	public int CountBuildingsOfKind(int kind)
	{
		int count = 0;
		for (int i = 0; i < buildings.Count; ++i)
		{
			MapObjectData info = buildings[i].Info;
			if (info.Category == kind)
			{
				count += info.Sprite.MinimumLevel;
			}
		}
		return count;
	}

	/// <summary>
	/// Creates fresh grids of Size + 12 per side and stamps each footprint at the building
	/// position. The plain grid has no padding. The bordered grid pads by 2 plus Info.Yield. The
	/// layout frames are then added.
	/// </summary>
	public void RebuildGrids()
	{
		grid = new BitGrid(Size + 12, Size + 12);
		gridWithBorder = new BitGrid(Size + 12, Size + 12);
		for (int i = 0; i < buildings.Count; ++i)
		{
			Building building = buildings[i];
			building.Info.FillFootprint(grid, (int)building.X, (int)building.Y, true, 0);
			building.Info.FillFootprint(gridWithBorder, (int)building.X, (int)building.Y, true, 2 + building.Info.Yield);
			// A type-0 building is treated as the CityHall, and this is where the CityHall
			// reference is set.
			if (building.BuildingType == 0)
			{
				cityHall = building;
			}
			// Readiness is refreshed here for each building, since the rebuild follows any list or
			// size change.
			building.UpdateNextLevelReadiness();
		}

		// 设置基础障碍物 增加主城阻隔
		AttackLayout(grid);
		AttackLayout(gridWithBorder);
		DefenseLayout(gridWithBorder);

		// Listeners run only after both grids are complete.
		onLayoutChanged.Invoke(this, null);
	}
	public void OnUpdate()
	{
		// Called each update tick, so building timers finish without a user action.
		_InvalidateQueue(ServerClock.GetServerNow());
	}

	/// <summary>
	/// Snapping depends on the parity of half the leftover space. Example: Size 20 and a footprint
	/// of 3 give 17/2 = 8, which is even, and that parity goes to SnapTo for both coordinates.
	/// </summary>
	public Point GetBuildingPoint(Building building, int x, int y)
	{
		bool isPositionEven = MineriaExtensions.IsEven((Size - building.Info.Footprint.Price) / 2);
		return new Point {
			X = MineriaExtensions.SnapTo(x, isPositionEven),
			Y = MineriaExtensions.SnapTo(y, isPositionEven)
		};
	}

	public bool IsPlacementValid(Building building)
	{
		// The building must lie inside ViewRect and overlap no other listed building. The identity
		// check lets a listed building be tested at a new spot without colliding with itself.
		bool valid = ViewRect.Contains(building.BoundingBox);
		if (valid)
		{
			for (int i = 0; i < buildings.Count; ++i)
			{
				if (buildings[i] != building && building.BoundingBox.IsOverlapped(buildings[i].BoundingBox))
				{
					valid = false;
					break;
				}
			}
		}
		return valid;
	}

	public bool IsPlacementValid(Rectangle rect)
	{
		// Every listed building is tested, since a bare rectangle has no owner to skip.
		bool valid = ViewRect.Contains(rect);
		for (int i = 0; i < buildings.Count; ++i)
		{
			if (rect.IsOverlapped(buildings[i].BoundingBox))
			{
				valid = false;
				break;
			}
		}
		return valid;
	}

	/// <summary>
	/// A level of 0 or less always passes. Type −1 checks the player's level, and any other type
	/// needs one building of that type at or above the level.
	/// </summary>
	public bool CheckSelfCondition(long type, long level)
	{
		bool result = false;
		if (level > 0)
		{
			if (type == -1)
			{
				if (Player.IsCurrentUserSet)
				{
					result = Player.Current.Level >= level;
				}
			}
			else
			{
				for (int i = 0; i < buildings.Count; ++i)
				{
					if (buildings[i].BuildingType == type && buildings[i].Level >= level)
					{
						result = true;
						break;
					}
				}
			}
		}
		else
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Searches square rings of growing radius around (x, y), up to Size − 1. It tries the eight
	/// mirrored offsets at each step and stops at the first valid spot. Each try moves the
	/// building, so after a failure it stays at the last point tried.
	/// </summary>
	public bool TryPlaceBuilding(Building building, int x, int y)
	{
		bool placed = false;
		for (int index = 0; index < Size && !placed; index++)
		{
			for (int j = 0; j <= index && !placed; ++j)
			{
				if (!placed)
				{
					placed = _TryPlaceAt(building, x + index, y + j);
				}
				if (!placed)
				{
					placed = _TryPlaceAt(building, x + index, y - j);
				}
				if (!placed)
				{
					placed = _TryPlaceAt(building, x - index, y + j);
				}
				if (!placed)
				{
					placed = _TryPlaceAt(building, x - index, y - j);
				}
				if (!placed)
				{
					placed = _TryPlaceAt(building, x + j, y + index);
				}
				if (!placed)
				{
					placed = _TryPlaceAt(building, x + j, y - index);
				}
				if (!placed)
				{
					placed = _TryPlaceAt(building, x - j, y + index);
				}
				if (!placed)
				{
					placed = _TryPlaceAt(building, x - j, y - index);
				}
			}
		}

		if (placed)
		{
			// Adding the building rebuilds the grids through CollectionChanged. Selecting it marks
			// the pending build.
			buildings.Add(building);
			SelectedBuilding = building;
			_UpdateHasPendingBuilding();
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_INVALID_POSITION);
		}

		return placed;
	}

	/// <summary>
	/// Checks, in order, the building limit, the prerequisite, gems, resources and a free builder.
	/// Each failure shows its own message. On success it only places a pending building (State −1,
	/// Level 0, id from server ticks). The build itself starts in ConfirmConstruction.
	/// </summary>
	public bool Construct(long buildingType, int x, int y)
	{
		PlaceBuildingContext placement = new PlaceBuildingContext();
		placement.buildingType = buildingType;
		placement.x = x;
		placement.y = y;
		placement.city = this;
		bool success = false;
		placement.info = GetCell(placement.buildingType, 1L);
		if (CheckBuildingLimit(placement.info))
		{
			if (CheckSelfCondition(placement.info.Sprite.Bonus, placement.info.Sprite.Reward))
			{
				if (Player.Current.Gem >= placement.info.Sprite.FixedCost)
				{
					if (CrystalAvailable >= placement.info.Sprite.Crystal
						&& MithrilAvailable >= placement.info.Sprite.Mithril
						&& GoldAvailable >= placement.info.Sprite.Gold)
					{
						if (HasFreeBuilder(placement.buildingType))
						{
							DateTime currentTime = ServerClock.GetServerNow();
							Building building = new Building
							{
								BuildingId = currentTime.Ticks,
								BuildingType = placement.buildingType,
								State = -1,
								Level = 0,
								UpgradeReady = currentTime,
								LastHarvest = currentTime,
								Parent = this
							};
							success = TryPlaceBuilding(building, placement.x, placement.y);
						}
						else
						{
							// With no builder free, the dialog shows the earliest build task.
							// Dismissing it completes that task and calls Construct again through
							// RetryConstruct.
							BuildQueueContext queue = new BuildQueueContext();
							queue.placement = placement;
							queue.task = GetBuildQueueTask(ServerClock.GetServerNow());
							if (queue.task != null)
							{
								MessageDialog.CreateMessage(
									Localization.Get(StringTable.igx(-474677938)),
									Localization.Get(StringTable.igx(-474677981)),
									queue.task.ReadValue(ServerClock.GetServerNow())).AddDismissListener(new Action(queue.RetryConstruct));
								// Returns true because a follow-up is pending, even though nothing
								// has been placed yet.
								success = true;
							}
							else
							{
								MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_QUEUE_FULL);
							}
						}
					}
					else
					{
						// The shortage dialog is priced from the cost value rounded up. Closing it
						// buys the missing resources and retries, and true is returned for the
						// pending follow-up.
						ResourceShortageDialog.Open((long)Math.Ceiling(placement.info.Sprite.ComputeCostValue(this)))
							.AddCloseListener(new Action(placement.OnResourcesPurchased));
						success = true;
					}
				}
				else
				{
					MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
				}
			}
			else
			{
				MessageDialog2.ShowNotice(string.Format(
					Localization.Get(StringTable.igx(-474659686)),
					GetCell(placement.info.Sprite.Bonus, placement.info.Sprite.Reward).Name,
					placement.info.Sprite.Reward));
			}
		}
		else if (placement.info.Category == 2 || placement.info.Category == 1 || placement.info.Category == 4)
		{
			// Kinds 1, 2 and 4 share a category cap, so one generic message covers them.
			MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474678009)));
		}
		else if (Player.Current.MainCity.CityHall.Info.GetLevelValue(placement.info.Id) == 0)
		{
			int requiredLevel = FormationTable.Current.CountUntilThreshold(placement.info, 0);
			MessageDialog2.ShowNotice(string.Format(
				Localization.Get(StringTable.igx(-474659686)),
				GetCell(0L, requiredLevel).Name,
				requiredLevel));
		}
		else
		{
			// Finds the level needed for one more building of this type. If the table index allows
			// that level, it is shown. Otherwise the type is at its maximum.
			int requiredLevel = FormationTable.Current.CountUntilThreshold(placement.info, CountActiveBuildings(placement.info.Id));
			if (requiredLevel <= GetCellIndex(placement.info.Id))
			{
				MessageDialog2.ShowNotice(string.Format(
					Localization.Get(StringTable.igx(-474677786)), requiredLevel));
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_MAX_OUT);
			}
		}
		return success;
	}

	/// <summary>
	/// Moves the building to the snapped point before validating it, so the building keeps this
	/// position whether or not the test passes.
	/// </summary>
	private bool _TryPlaceAt(Building building, int x, int y)
	{
		Point point = GetBuildingPoint(building, x, y);
		building.X = point.X;
		building.Y = point.Y;
		return IsPlacementValid(building);
	}

	/// <summary>
	/// Confirming starts the build if a builder is free and otherwise offers the queue dialog.
	/// Declining removes the building, clears the selection and disposes it. Only the decline path
	/// returns true.
	/// </summary>
	public bool ConfirmConstruction(Player player, Building building, bool confirm)
	{
		MoveBuildingContext move = new MoveBuildingContext();
		move.building = building;
		move.player = player;
		move.confirm = confirm;
		move.city = this;
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);

		bool removed = false;

		if (buildings.Contains(move.building))
		{
			if (move.confirm)
			{
				if (HasFreeBuilder(move.building.BuildingType))
				{
					move.building.BuildOrUpgrade(move.player, currentDate, false);
				}
				else
				{
					UpgradeRetryContext retry = new UpgradeRetryContext();
					retry.move = move;
					retry.task = GetBuildQueueTask(ServerClock.GetServerNow());
					if (retry.task != null)
					{
						MessageDialog.CreateMessage(
							Localization.Get(StringTable.igx(-474677938)),
							Localization.Get(StringTable.igx(-474677981)),
							retry.task.ReadValue(ServerClock.GetServerNow())).AddDismissListener(new Action(retry.RetryConfirmConstruction));
					}
					else
					{
						MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_QUEUE_FULL);
					}
				}
			}
			else
			{
				buildings.Remove(move.building);
				if (SelectedBuilding == move.building)
				{
					SelectedBuilding = null;
				}
				move.building.Dispose();
				removed = true;
			}

			_UpdateHasPendingBuilding();
		}

		return removed;
	}

	/// <summary>
	/// BuildOrUpgrade is first called with true, and only when that returns true does the upgrade
	/// go ahead, with false, once a builder is free.
	/// </summary>
	public void Upgrade(Player player, Building building)
	{
		DateTime serverTime = ServerClock.GetServerNow();
		_InvalidateQueue(serverTime);

		if (buildings.Contains(building) && building.BuildOrUpgrade(player, serverTime, true))
		{
			if (HasFreeBuilder(building.BuildingType))
			{
				building.BuildOrUpgrade(player, serverTime, false);
			}
			else
			{
				ElapsedTimeSource task = GetBuildQueueTask(ServerClock.GetServerNow());
				if (task != null)
				{
					MessageDialog.CreateMessage(
						Localization.Get(StringTable.igx(-474677938)),
						Localization.Get(StringTable.igx(-474677981)),
						task.ReadValue(ServerClock.GetServerNow())).AddDismissListener(delegate
						{
							// The earliest task is completed first, so the retry below sees its
							// builder as freed. The retry goes through Upgrade again, so all
							// checks repeat.
							task.Complete(ServerClock.GetServerNow());
							if (HasFreeBuilder(building.BuildingType))
							{
								Upgrade(player, building);
							}
						});
				}
				else
				{
					MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_QUEUE_FULL);
				}
			}
		}
	}

	public void SpeedUpUpgrade(Player player, Building building)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building))
		{
			building.SpeedUpUpgrade(player, currentDate);
			_InvalidateStorage(building);
		}
	}

	public void PurchaseUpgrade(Player player, Building building)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building))
		{
			building.PurchaseUpgrade(player, currentDate);
			_InvalidateStorage(building);
		}
	}

	public void SpeedUpBuildingWithItem(Player player, Building building, int itemId)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building))
		{
			building.SpeedUpBuildingWithItem(player, itemId, currentDate);
		}
	}

	public void NotifyStateChanged(Building building)
	{
		onStateChanged.Invoke(building);
	}

	/// <summary>
	/// Listeners run first. A new building (level 1) in Normal state then defers loot collection, a
	/// type-specific refresh and a power recalculation to UpdateManager. Readiness is always
	/// refreshed.
	/// </summary>
	public void OnBuildingUpgraded(Building building, long oldLevel, long newLevel)
	{
		onUpgrading.Invoke(building, oldLevel, newLevel);
		if (state == CityState.Normal && newLevel == 1)
		{
			UpdateManager.BeginInvoke(delegate
			{
				_CollectResources();
				switch (building.BuildingType)
				{
					case 0:
						ResourceStock.Current.NotifyChanged();
						break;
					case 17:
						Player.Current.StartBonusRefresh(5);
						break;
				}
				Player.Current.RecalculatePower();
			});
		}
		_InvalidateBuildings();
	}

	public void NotifyMoving(Building building)
	{
		onMoving.Invoke(building);
	}

	public void OnTechnologyChanged(BuildingSlot slot, int oldLevel, int newLevel)
	{
		onTechChanged.Invoke(slot, oldLevel, newLevel);
		// Only a change to level 0 in Normal state starts the bonus refresh and a deferred power
		// recalculation.
		if (state == CityState.Normal && newLevel == 0)
		{
			Player.Current.StartBonusRefresh(5);
			UpdateManager.BeginInvoke(new Action(RecalculatePlayerPower));
		}
	}

	public void InstantDemolish(Building building)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		// Demolition applies only to buildings in State 1.
		if (buildings.Contains(building) && building.State == 1)
		{
			building.InstantDemolish(currentDate);
		}
	}

	public void StartDemolition(Building building)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building) && building.State == 1)
		{
			// StartDemolition takes a builder, unlike InstantDemolish, so it follows the same
			// free-builder or queue-dialog path as Upgrade.
			if (HasFreeBuilder(building.BuildingType))
			{
				building.StartDemolition(currentDate);
			}
			else
			{
				ElapsedTimeSource task = GetBuildQueueTask(ServerClock.GetServerNow());
				if (task != null)
				{
					MessageDialog.CreateMessage(
						Localization.Get(StringTable.igx(-474677938)),
						Localization.Get(StringTable.igx(-474677981)),
						task.ReadValue(ServerClock.GetServerNow())).AddDismissListener(delegate
						{
							task.Complete(ServerClock.GetServerNow());
							if (HasFreeBuilder(building.BuildingType))
							{
								StartDemolition(building);
							}
						});
				}
				else
				{
					MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_QUEUE_FULL);
				}
			}
		}
	}

	public void Repair(Player player, Building building)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building))
		{
			if (HasFreeBuilder(building.BuildingType))
			{
				// The true argument here differs from RepairAll, which passes false for every
				// building.
				building.RepairBuilding(player, currentDate, true);
			}
			else
			{
				ElapsedTimeSource task = GetBuildQueueTask(ServerClock.GetServerNow());
				if (task != null)
				{
					MessageDialog.CreateMessage(
						Localization.Get(StringTable.igx(-474677938)),
						Localization.Get(StringTable.igx(-474677981)),
						task.ReadValue(ServerClock.GetServerNow())).AddDismissListener(delegate
						{
							task.Complete(ServerClock.GetServerNow());
							if (HasFreeBuilder(building.BuildingType))
							{
								Repair(player, building);
							}
						});
				}
				else
				{
					MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_QUEUE_FULL);
				}
			}
		}
	}

	public void CancelRepair(Building building)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building))
		{
			building.CancelRepair(currentDate);
		}
	}

	/// <summary>
	/// Adds up repair costs for defense buildings in State 1 whose health is below their
	/// footprint's full health.
	/// </summary>
	public ResourceCost GetRepairCost()
	{
		ResourceCost cost = new ResourceCost();
		for (int i = 0; i < buildings.Count; i++)
		{
			Building building = buildings[i];
			if (building.Health < building.Info.Footprint.Health && building.Info.IsDefense && building.State == 1)
			{
				ResourceCost healingCost = building.CalculateRepairCost();
				cost.Crystal += healingCost.Crystal;
				cost.Mithril += healingCost.Mithril;
				cost.Gold += healingCost.Gold;
				cost.Tokens += healingCost.Tokens;
			}
		}
		return cost;
	}

	public void RepairAll(Player player)
	{
		DateTime serverTime = ServerClock.GetServerNow();
		_InvalidateQueue(serverTime);
		ResourceCost totalCost = GetRepairCost();

		// Repairs proceed only when all three resources cover the total. Otherwise the shortage
		// dialog buys the shortfall and calls RepairAll again, which rechecks.
		if (CrystalAvailable >= totalCost.Crystal && MithrilAvailable >= totalCost.Mithril && GoldAvailable >= totalCost.Gold)
		{
			for (int i = 0; i < buildings.Count; i++)
			{
				buildings[i].RepairBuilding(player, serverTime, false);
			}
			DialogManager.GetInstance().Flush();
		}
		else
		{
			ResourceShortageDialog.Open((long)Math.Ceiling(totalCost.ComputeCostValue(this))).AddCloseListener(delegate
			{
				ResourceLoot missing = totalCost.ComputeShortfall(this);
				BuyResource(player, missing.Crystal, missing.Mithril, missing.Gold);
				RepairAll(player);
			});
		}
	}

	public void BuyRepairAll(Player player)
	{
		DateTime httpTime = ServerClock.GetServerNow();
		_InvalidateQueue(httpTime);
		ResourceCost totalCost = GetRepairCost();
		// The gem price is the total value of the repair cost, rounded up.
		long price = (long)Math.Ceiling(totalCost.ComputeTotalValue(this));

		if (Player.Current.Gem >= price)
		{
			// The command is sent before the local state changes. Each resource is then reduced by
			// at most what is available, so the locked plunder is never spent.
			UserBatchCommand.Execute(225, new BattleReportData { Name = Id }, httpTime);
			DialogManager.GetInstance().Flush();
			Crystal -= Math.Min(totalCost.Crystal, CrystalAvailable);
			Mithril -= Math.Min(totalCost.Mithril, MithrilAvailable);
			Gold -= Math.Min(totalCost.Gold, GoldAvailable);
			Player.Current.Gem -= price;

			for (int i = 0; i < buildings.Count; i++)
			{
				// The same damage test as GetRepairCost, so exactly the buildings that were priced
				// start repairing.
				if (buildings[i].Health < buildings[i].Info.Footprint.Health && buildings[i].Info.IsDefense && buildings[i].State == 1)
				{
					buildings[i].StartRepairing(httpTime);
				}
			}
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
		}
	}

	public void BuyRepair(Player player, Building building)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building))
		{
			building.BuyRepair(player, currentDate);
		}
	}

	public void CancelConstruction(Building building)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		// Only a building in State 0 can be cancelled. A new one (Level 0) loses the selection
		// before it leaves the list.
		if (buildings.Contains(building) && building.State == 0)
		{
			if (building.Level == 0 && SelectedBuilding == building)
			{
				SelectedBuilding = null;
			}
			building.State = 1;
			// AND with −2 clears only the lowest bit of Flag.
			building.Flag &= -2;
			building.HelpRequest = building.Level;
			if (building.Level == 0)
			{
				// A new building has no previous level to return to, so it is removed entirely. An
				// upgrade instead returns to State 1 at its old level.
				buildings.Remove(building);
			}
			UserBatchCommand.Execute(207, new BattleReportData { Name = Id, Timestamp = building.BuildingId }, currentDate);
			DialogManager.GetInstance().Flush();
			MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474678736)));
		}
	}

	public void StartTechnologyResearch(Player player, Building building, int techId)
	{
		DateTime serverTime = ServerClock.GetServerNow();
		_InvalidateQueue(serverTime);

		if (buildings.Contains(building))
		{
			// Only one research may run at a time. While one runs, the dialog offers to speed it
			// up and then retries this call.
			if (BuildingSlot.NoneResearching(Player.Current.Technologies))
			{
				if (HasFreeBuilder(building.BuildingType))
				{
					building.StartTechnologyResearch(player, techId, serverTime);
				}
				else
				{
					ElapsedTimeSource task = GetBuildQueueTask(ServerClock.GetServerNow());
					if (task != null)
					{
						MessageDialog.CreateMessage(
							Localization.Get(StringTable.igx(-474677938)),
							Localization.Get(StringTable.igx(-474677981)),
							task.ReadValue(ServerClock.GetServerNow())).AddDismissListener(delegate
							{
								task.Complete(ServerClock.GetServerNow());
								if (HasFreeBuilder(building.BuildingType))
								{
									StartTechnologyResearch(player, building, techId);
								}
							});
					}
					else
					{
						MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_QUEUE_FULL);
					}
				}
			}
			else
			{
				BuildingSlot technologyInResearch = Player.Current.TechnologyInResearch;
				if (technologyInResearch != null)
				{
					MessageDialog.CreateMessage(
						Localization.Get(StringTable.igx(-474677819)),
						Localization.Get(StringTable.igx(-474677826)),
						technologyInResearch.GetRemainingSeconds(ServerClock.GetServerNow())).AddDismissListener(delegate
						{
							// The running research is sped up only if it is still active when the
							// dialog closes, and the retry happens only once nothing is
							// researching.
							if (technologyInResearch.IsResearching)
							{
								SpeedUpTechnology(Player.Current, building, technologyInResearch.BuildingId);
							}
							if (BuildingSlot.NoneResearching(Player.Current.Technologies))
							{
								StartTechnologyResearch(player, building, techId);
							}
						});
				}
				else
				{
					MessageDialog2.ShowErrorCode(ServerError.ERROR_TECH_QUEUE_FULL);
				}
			}
		}
	}

	public void CancelTechnologyResearch(Player player, Building building, int techId)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building))
		{
			building.CancelTechnologyResearch(player, techId, currentDate);
		}
	}

	public void SpeedUpTechnology(Player player, Building building, int techId)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building))
		{
			building.SpeedUpTechnology(player, techId, currentDate);
		}
	}

	public void StartTechnologyUpgrade(Player player, Building building, int techId)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building))
		{
			building.StartTechnologyUpgrade(player, techId, currentDate);
		}
	}

	public void SpeedUpTechnologyWithItem(Player player, Building building, int techId, int itemId)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building))
		{
			building.SpeedUpTechnologyWithItem(player, techId, itemId, currentDate);
		}
	}

	public void Harvest(Building building)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building))
		{
			building.Harvest(currentDate);
		}
	}

	/// <summary>
	/// Training needs a sage only when the building is idle. If none is free, the dialog for the
	/// earliest training task completes it on dismiss and retries. Otherwise each troop is trained,
	/// and true is returned only if every call succeeded.
	/// </summary>
	public bool TrainTroops(Building building, Troop[] toTrain)
	{
		TroopTrainContext train = new TroopTrainContext();
		train.building = building;
		train.troops = toTrain;
		train.city = this;
		bool result = false;
		DateTime serverTime = ServerClock.GetServerNow();
		_InvalidateQueue(serverTime);
		if (buildings.Contains(train.building))
		{
			if (train.building.TotalTroopsInTraining == 0 && AvailableSageCount <= 0)
			{
				TrainQueueContext queue = new TrainQueueContext();
				queue.train = train;
				queue.task = GetSpyQueueTask(ServerClock.GetServerNow());
				if (queue.task != null)
				{
					MessageDialog.CreateMessage(
						Localization.Get(StringTable.igx(-474677870)),
						Localization.Get(StringTable.igx(-474677645)),
						queue.task.ReadValue(ServerClock.GetServerNow())).AddDismissListener(new Action(queue.RetryTrainTroops));
				}
				else
				{
					MessageDialog2.ShowErrorCode(ServerError.ERROR_SPY_NO_SAGE);
				}
			}
			else
			{
				result = true;
				for (int i = 0; i < train.troops.Length; ++i)
				{
					// Using &= means every troop is still attempted after one fails.
					result &= train.building.TrainTroops(train.troops[i], serverTime);
				}
			}
		}
		return result;
	}

	public bool TrainTroops(Building building, Troop troop)
	{
		return TrainTroops(building, new Troop[] { troop });
	}

	public void RemoveTroopsFromTraining(Building building, Troop troop)
	{
		DateTime serverTime = ServerClock.GetServerNow();
		_InvalidateQueue(serverTime);
		if (buildings.Contains(building))
		{
			building.RemoveTroopsFromTraining(troop, serverTime);
		}
	}

	public bool QueueTroopTraining(Building building, Troop[] toQueue)
	{
		bool result = false;
		DateTime serverTime = ServerClock.GetServerNow();
		_InvalidateQueue(serverTime);
		if (buildings.Contains(building))
		{
			// Same sage rule as TrainTroops. Here the retry is an inline delegate that requeues
			// only when a sage is then free.
			if (building.TotalTroopsInTraining == 0 && AvailableSageCount <= 0)
			{
				ElapsedTimeSource task = GetSpyQueueTask(ServerClock.GetServerNow());
				if (task != null)
				{
					MessageDialog.CreateMessage(
						Localization.Get(StringTable.igx(-474677870)),
						Localization.Get(StringTable.igx(-474677645)),
						task.ReadValue(ServerClock.GetServerNow())).AddDismissListener(delegate
						{
							task.Complete(ServerClock.GetServerNow());
							if (AvailableSageCount > 0)
							{
								QueueTroopTraining(building, toQueue);
							}
						});
				}
				else
				{
					MessageDialog2.ShowErrorCode(ServerError.ERROR_SPY_NO_SAGE);
				}
			}
			else
			{
				result = true;
				for (int i = 0; i < toQueue.Length; ++i)
				{
					result &= building.QueueTroopTraining(toQueue[i], serverTime);
				}
			}
		}
		return result;
	}

	public bool QueueTroopTraining(Building building, Troop troop)
	{
		return QueueTroopTraining(building, new Troop[] { troop });
	}

	public void AssignTroopToBuilding(Building building, Troop troop)
	{
		DateTime serverTime = ServerClock.GetServerNow();
		_InvalidateQueue(serverTime);
		if (buildings.Contains(building))
		{
			// Assigning a troop is done by removing it from the building's healing.
			building.RemoveTroopsFromHealing(troop, serverTime);
		}
	}

	public void RecallAllTroops(Player player, Building building)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building))
		{
			building.RecallAllTroops(player, currentDate);
		}
	}

	public bool BuyInstantTraining(Player player, Building building, Troop[] queueOfTroop)
	{
		bool available = false;
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);

		if (buildings.Contains(building))
		{
			// The cost is worked out for the whole queue. Its Tokens part sets both the gem price
			// and the energy needed.
			ResourceCost cost = building.CalculateTroopCost((IList<Troop>)queueOfTroop);
			long price = ItemCatalog.Current.GetPrice(cost.Tokens);
			if (price <= player.Gem)
			{
				// The energy check passes when the building has no energy cap.
				if (building.Energy >= building.ScaleEnergyCost(cost.Tokens) || !building.HasEnergyCap)
				{
					if (CrystalAvailable >= cost.Crystal && MithrilAvailable >= cost.Mithril
						&& GoldAvailable >= cost.Gold)
					{
						// The server command goes out before the local deductions, and the wounded
						// removal below applies only to type-17 buildings.
						UserBatchCommand.Execute(
							234,
							new BattleReportData
							{
								Name = Id,
								Timestamp = building.BuildingId,
								Troops = queueOfTroop
							},
							currentDate);
						DialogManager.GetInstance().Flush();

						player.Gem -= price;

						BeginUpdate();
						Crystal -= cost.Crystal;
						Mithril -= cost.Mithril;
						Gold -= cost.Gold;
						if (building.BuildingType == 17)
						{
							for (int i = 0; i < queueOfTroop.Length; i++)
							{
								RemoveWoundedTroop(queueOfTroop[i]);
							}
						}
						EndUpdate();
						// Energy is taken and troops added after EndUpdate, so troop listeners see
						// the resources already reduced.
						building.ConsumeEnergy(cost.Tokens, currentDate);
						AddTroops(queueOfTroop, building);
						available = true;
					}
					else if (CrystalAvailable < cost.Crystal)
					{
						MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474659935)));
					}
					else if (MithrilAvailable < cost.Mithril)
					{
						MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474659968)));
					}
					else if (GoldAvailable < cost.Gold)
					{
						MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474659899)));
					}
				}
				else
				{
					MessageDialog2.ShowMessage(TextHelper.FormatLocalized(
						StringTable.igx(-474659741),
						new object[] { building.Info.Name }));
				}
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
			}
		}

		return available;
	}

	/// <summary>
	/// Each troop is merged into troops through Troop.AddTroop. Listeners get the whole batch, and
	/// in Normal state the power recalculation is deferred. Null or empty input does nothing.
	/// </summary>
	public void AddTroops(Troop[] added, Building building)
	{
		TroopsAddContext context = new TroopsAddContext();
		context.building = building;
		context.city = this;
		if (added != null && added.Length > 0)
		{
			foreach (Troop troop in added)
			{
				Troop.AddTroop(troops, troop);
			}
			onTroopChanged.Invoke(added, context.building);
			if (state == CityState.Normal)
			{
				UpdateManager.BeginInvoke(new Action(context.OnTroopsAdded));
			}
		}
	}

	public void AddWoundedTroops(Troop[] wounded)
	{
		// Unlike AddTroops, this raises no troop-changed event and does not check wounded for
		// null.
		foreach (Troop troop in wounded)
		{
			Troop.AddTroop(woundedTroops, troop);
		}
	}

	public void AddWoundedTroop(Troop troop)
	{
		Troop.AddTroop(woundedTroops, troop);
	}

	public void RemoveWoundedTroop(Troop troop)
	{
		Troop.RemoveTroop(woundedTroops, troop, false);
	}

	public void DismissTroop(Troop troop)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		// The troop is removed locally first, then the command is sent and flushed.
		Troop.RemoveTroop(troops, troop, false);
		UserBatchCommand.Execute(231, new BattleReportData { Name = Id, LeadTroop = troop }, currentDate);
		DialogManager.GetInstance().Flush();
	}

	public void DismissWoundedTroop(Troop troop)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		Troop.RemoveTroop(woundedTroops, troop, false);
		UserBatchCommand.Execute(232, new BattleReportData { Name = Id, LeadTroop = troop }, currentDate);
		DialogManager.GetInstance().Flush();
	}

	public void SpeedUpTrainingWithItem(Player player, Building building, int itemId)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building))
		{
			building.SpeedUpTrainingWithItem(player, itemId, currentDate);
		}
	}

	public void PurchaseTroopBoost(Player player, Building building)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		if (buildings.Contains(building))
		{
			building.PurchaseTroopBoost(player, currentDate);
		}
	}

	public void PurchaseAllTroopBoosts(Player player)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		// The combined cost of all unboosted barracks is checked up front, then each one is
		// boosted separately.
		if (Player.Current.Gem >= BarrackBoostCostTotal(currentDate))
		{
			for (int i = 0; i < buildings.Count; ++i)
			{
				long type = buildings[i].BuildingType;
				if (type == 7 || type == 8)
				{
					if (!buildings[i].IsTroopBoostActive(currentDate))
					{
						buildings[i].PurchaseTroopBoost(player, currentDate);
					}
				}
			}
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
		}
	}

	public void BuyResource(Player player, long crystal, long mithril, long gold)
	{
		DateTime currentDate = ServerClock.GetServerNow();
		_InvalidateQueue(currentDate);
		// The gem price is the three curve values summed and rounded up. Example: 1.2 + 0.5 + 0.4
		// = 2.1 becomes 3 gems.
		long cost = (long)Math.Ceiling(
			GeometryUtil.InterpolateCurve(GameSettings2.Current.ResourceTiers, crystal)
			+ GeometryUtil.InterpolateCurve(GameSettings2.Current.MarchTiers, mithril)
			+ GeometryUtil.InterpolateCurve(GameSettings2.Current.ScoutTiers, gold));

		if (player.Gem >= cost)
		{
			UserBatchCommand.Execute(
				219,
				new BattleReportData
				{
					Name = Id,
					Loot = new ResourceLoot { Crystal = crystal, Mithril = mithril, Gold = gold }
				},
				currentDate);
			DialogManager.GetInstance().Flush();

			player.Gem -= cost;
			// These adds go through the setters, so amounts beyond storage room land in the hall
			// loot.
			Crystal += crystal;
			Mithril += mithril;
			Gold += gold;
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
		}
	}

	private bool HasRetreatingArmy()
	{
		bool retreating = false;
		// Returns true at the first active march that reports a retreat for the current player.
		foreach (Army entry in (IEnumerable<Army>)Player.Current.Report.ActiveMarches)
		{
			if (entry.IsRetreat(Player.Current))
			{
				retreating = true;
				break;
			}
		}
		return retreating;
	}

	public void TeleportWithItem(MapCell mapCell, int itemId)
	{
		// The item teleport needs no active marches at all, and none retreating.
		if (Player.Current.Report.ActiveMarches.Count == 0)
		{
			if (!HasRetreatingArmy())
			{
				ContinentManager.Instance.AddMarker(mapCell.MapLocation, 11, 1, StringTable.igx(-474678366));
				new InventoryQuery().WithRequest(new LordInfoRequest
				{
					PlayerName = mapCell.Continent.Id,
					Season = mapCell.X,
					Count = mapCell.Y,
					Slot = itemId
				}).SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(
					delegate (MapCellResponse2 response, ManagedSocket socket)
					{
						// The marker is removed whether or not the response succeeded. The
						// position is updated only on success.
						ContinentManager.Instance.RemoveMarker(mapCell.MapLocation, 11, 1, StringTable.igx(-474678366));
						if (response != null && response.Error == null && response.Cell != null)
						{
							PosX = response.Cell.X;
							PosY = response.Cell.Y;
							MapCellID = response.Cell.MapCellID;
							MainScene.SetMapAutoScroll(false);
							ContinentManager.Instance.UpdateMapCell(response.Cell, 1);
							ContinentManager.Instance.SelectMapCellAt(mapCell.Continent.ToWorldPosition(
								new Vector2((float)response.Cell.X, (float)response.Cell.Y)));
							Player.Current.BuyAndConsume(itemId, 1);
							Player.Current.Report.RefreshArmyLists();
						}
					}));
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_ARMY_IN_RETREAT);
			}
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_ARMY_OUTSIDE);
		}
	}

	public void MigrateCity(MapCell mapCell, int itemId)
	{
		// Migration needs the CityHall at or below the level limit, no guild and no active
		// marches. Each failed condition has its own error code.
		if (CityHall.Level <= GameSettings2.Current.MaxSelectedUnits)
		{
			if (Player.Current.GuildInfo == null)
			{
				if (Player.Current.Report.ActiveMarches.Count == 0)
				{
					ContinentManager.Instance.AddMarker(mapCell.MapLocation, 11, 1, StringTable.igx(-474678366));
					// Both the target cell and the current city get a marker. The callback reads
					// MapLocation before PosX changes, so it removes the marker at the old spot.
					ContinentManager.Instance.AddMarker(MapLocation, 11, 1, StringTable.igx(-474678366));
					new GuildListRequest().WithRequest(new LordInfoRequest
					{
						PlayerName = mapCell.Continent.Id,
						Season = mapCell.X,
						Count = mapCell.Y,
						Slot = itemId
					}).SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(
						delegate (MapCellResponse2 response, ManagedSocket socket)
						{
							ContinentManager.Instance.RemoveMarker(mapCell.MapLocation, 11, 1, StringTable.igx(-474678366));
							ContinentManager.Instance.RemoveMarker(MapLocation, 11, 1, StringTable.igx(-474678366));
							if (response != null && response.Error == null && response.Cell != null)
							{
								PosX = response.Cell.X;
								PosY = response.Cell.Y;
								MapCellID = response.Cell.MapCellID;
								Id = response.Route.Id;
								// The server can assign a different player id. In that case the
								// notice and intro dialogs are marked shown.
								if (response.Player.Id != Player.Current.Id)
								{
									MailDialog.MarkNoticeShown();
									ReportDialog2.MarkIntroShown();
								}
								// The recruit channel is switched off before Faction changes and
								// switched on after, so the second request reads the channel for
								// the new faction.
								new ChatHistoryRequest2().WithRequest(new SettingsRequest { Value = Player.Current.FactionRecruitChannel, Enabled = false });
								ChatMessage.WorldChat.Clear();
								Player.Current.Id = response.Player.Id;
								Player.Current.Faction = response.Player.Faction;
								Player.Current = Player.Current;
								new ChatHistoryRequest2().WithRequest(new SettingsRequest { Value = Player.Current.FactionRecruitChannel, Enabled = true });
								MainScene.SetMapAutoScroll(false);
								ContinentManager.Instance.UpdateMapCell(response.Cell, 1);
								ContinentManager.Instance.SelectMapCellAt(mapCell.Continent.ToWorldPosition(
									new Vector2((float)response.Cell.X, (float)response.Cell.Y)));
								Player.Current.ConsumeItem(itemId, 1);
								Player.Current.Report.RefreshArmyLists();
								Player.Current.CheckCrossKingdomTeleport();
							}
						}));
				}
				else
				{
					MessageDialog2.ShowErrorCode(ServerError.ERROR_RELOCATION_ARMIES_OUTSIDE);
				}
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_RELOCATION_IN_GUILD);
			}
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_RELOCATION_CITY_LEVEL);
		}
	}

	/// <summary>
	/// Unlike TeleportWithItem, this checks only for retreating armies, not for any active march.
	/// </summary>
	public void AdvancedTeleport(MapCell mapCell, int itemId)
	{
		if (!HasRetreatingArmy())
		{
			ContinentManager.Instance.AddMarker(mapCell.MapLocation, 11, 1, StringTable.igx(-474678366));
			ContinentManager.Instance.AddMarker(MapLocation, 11, 1, StringTable.igx(-474678366));
			new Request424Handler().WithRequest(new LordInfoRequest
			{
				PlayerName = mapCell.Continent.Id,
				Season = mapCell.X,
				Count = mapCell.Y,
				Slot = itemId
			}).SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(
				delegate (MapCellResponse2 response, ManagedSocket socket)
				{
					ContinentManager.Instance.RemoveMarker(mapCell.MapLocation, 11, 1, StringTable.igx(-474678366));
					ContinentManager.Instance.RemoveMarker(MapLocation, 11, 1, StringTable.igx(-474678366));
					if (response != null && response.Error == null && response.Cell != null)
					{
						PosX = response.Cell.X;
						PosY = response.Cell.Y;
						MapCellID = response.Cell.MapCellID;
						ContinentManager.Instance.UpdateMapCell(response.Cell, 1);
						ContinentManager.Instance.SelectMapCellAt(mapCell.Continent.ToWorldPosition(
							new Vector2((float)response.Cell.X, (float)response.Cell.Y)));
						Player.Current.BuyAndConsume(itemId, 1);
						Player.Current.Report.RefreshArmyLists();
					}
				}));
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_ARMY_IN_RETREAT);
		}
	}

	public void LocalTeleport(MapCell mapCell, int itemId)
	{
		// The callback lives on a context object, which carries the cell, item and city into
		// OnResponse.
		TeleportAltContext context = new TeleportAltContext();
		context.cell = mapCell;
		context.itemId = itemId;
		context.city = this;
		if (!HasRetreatingArmy())
		{
			ContinentManager.Instance.AddMarker(context.cell.MapLocation, 11, 1, StringTable.igx(-474678366));
			ContinentManager.Instance.AddMarker(MapLocation, 11, 1, StringTable.igx(-474678366));
			new MapBlockRequest().WithRequest(new LordInfoRequest
			{
				PlayerName = context.cell.Continent.Id,
				Season = context.cell.X,
				Count = context.cell.Y,
				Slot = context.itemId
			}).SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(context.OnResponse));
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_ARMY_IN_RETREAT);
		}
	}

	public void RelocateCity(MapCell mapCell, int itemId)
	{
		if (!HasRetreatingArmy())
		{
			ContinentManager.Instance.AddMarker(mapCell.MapLocation, 11, 1, StringTable.igx(-474678366));
			ContinentManager.Instance.AddMarker(MapLocation, 11, 1, StringTable.igx(-474678366));
			new DataSyncRequest().WithRequest(new LordInfoRequest
			{
				PlayerName = mapCell.Continent.Id,
				Season = mapCell.X,
				Count = mapCell.Y,
				Slot = itemId
			}).SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(
				delegate (MapCellResponse2 response, ManagedSocket socket)
				{
					ContinentManager.Instance.RemoveMarker(mapCell.MapLocation, 11, 1, StringTable.igx(-474678366));
					ContinentManager.Instance.RemoveMarker(MapLocation, 11, 1, StringTable.igx(-474678366));
					if (response != null && response.Error == null && response.Cell != null)
					{
						PosX = response.Cell.X;
						PosY = response.Cell.Y;
						MapCellID = response.Cell.MapCellID;
						ContinentManager.Instance.UpdateMapCell(response.Cell, 1);
						ContinentManager.Instance.SelectMapCellAt(mapCell.Continent.ToWorldPosition(
							new Vector2((float)response.Cell.X, (float)response.Cell.Y)));
						Player.Current.BuyAndConsume(itemId, 1);
						Player.Current.Report.RefreshArmyLists();
					}
				}));
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_ARMY_IN_RETREAT);
		}
	}

	public void TeleportToCell(int itemId)
	{
		// Only the item id is sent, so the server picks the target cell. The camera focuses on the
		// current city immediately and again after the move.
		TeleportContext context = new TeleportContext();
		context.itemId = itemId;
		context.city = this;
		if (!HasRetreatingArmy())
		{
			ContinentManager.Instance.AddMarker(MapLocation, 11, 1, StringTable.igx(-474678366));
			new ServerStatusRequest().WithRequest(new LordInfoRequest { Slot = context.itemId })
				.SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(context.OnResponse));
			UpdateManager.BeginInvoke(new Action(context.FocusCity));
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_ARMY_IN_RETREAT);
		}
	}

	public bool HasBuildingOfType(int type)
	{
		Building building = FindBuildingOfType(type);
		// Only the first non-pending building of the type is checked, and it must be built.
		return building != null && building.Level > 0;
	}

	public Building FindBuildingOfType(int type)
	{
		Building result = null;
		for (int i = 0; i < buildings.Count; i++)
		{
			if (buildings[i].State != -1 && buildings[i].BuildingType == type)
			{
				result = buildings[i];
				break;
			}
		}
		return result;
	}

	public int CountActiveBuildings(int type)
	{
		int count = 0;
		for (int i = 0; i < buildings.Count; i++)
		{
			if (buildings[i].State != -1 && buildings[i].BuildingType == type)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Removes dead and wounded losses from troops. The wounded are not added to woundedTroops
	/// here. It then resets the recovery start and rate, applies each damage record to the building
	/// with that id, and recomputes resources when there were damages. IsProcessingBattleLoss is
	/// true throughout.
	/// </summary>
	public void ApplyBattleLoss(Troop[] deadTroops, Troop[] woundedLoss, LootRecord[] damages)
	{
		processBattleLoss = true;
		if (deadTroops != null)
		{
			for (int i = 0; i < deadTroops.Length; i++)
			{
				Troop.RemoveTroop(troops, deadTroops[i], true);
			}
		}
		if (woundedLoss != null)
		{
			for (int i = 0; i < woundedLoss.Length; i++)
			{
				Troop.RemoveTroop(troops, woundedLoss[i], true);
			}
		}
		RecoverStart = ServerClock.GetServerNow();
		RecoverRate = GameSettings2.Current.ZoomMaximum;
		if (damages != null)
		{
			for (int i = 0; i < damages.Length; i++)
			{
				Building building = _FindBuilding(damages[i].FirstValue);
				if (building != null)
				{
					building.ApplyAttackDamage(damages[i]);
				}
			}
			_ResetResource();
		}
		processBattleLoss = false;
	}

	public ElapsedTimeSource GetBuildQueueTask(DateTime now)
	{
		// Returns the build or research task with the least time remaining, or null when none is
		// running.
		return _FindEarliest(_GetBuildTasks(), now);
	}

	public ElapsedTimeSource GetSpyQueueTask(DateTime now)
	{
		return _FindEarliest(_GetTrainTasks(), now);
	}

	/// <summary>
	/// Adjusts health only for category-2 buildings when the health buff changes.
	/// </summary>
	public void ApplyHealthBuff(float oldBuff, float newBuff)
	{
		for (int i = 0; i < buildings.Count; i++)
		{
			MapObjectData info = buildings[i].Info;
			if (info.Category == 2)
			{
				if (GameSettings2.Current != null && GameSettings2.Current.EnableBuildingHealthBuffFix)
				{
					long baseHealth = info.Footprint.Health;
					// The flagged formula adds ceil((base × (1 + new) / (1 + old) − base) / 1000)
					// + 1. Example: base 10000, old 0 and new 0.1 give ceil(1000 / 1000) + 1 = 2.
					buildings[i].Health += (float)Math.Ceiling((double)((baseHealth * (1f + newBuff) / (1f + oldBuff) - baseHealth) / 1000f)) + 1f;
				}
				else
				{
					buildings[i].Health += info.Footprint.Health - info.Footprint.Health / newBuff * oldBuff;
				}
			}
		}
	}

	/// <summary>
	/// Undoes the constructor's subscriptions, disposes every event list, releases both grids, then
	/// runs the base cleanup.
	/// </summary>
	protected override void _DisposeInternal()
	{
		buildings.CollectionChanged -= new EventHandler<CollectionChangedEventArgs>(_OnBuildingsChanged);
		troops.PropertyChanged -= new PropertyChangedEventHandler(_OnTroopsChanged);
		woundedTroops.PropertyChanged -= new PropertyChangedEventHandler(_OnWoundedTroopsChanged);
		onLayoutChanged.Dispose();
		onMoving.Dispose();
		onTroopChanged.Dispose();
		onUpgrading.Dispose();
		onTechChanged.Dispose();
		onStateChanged.Dispose();
		ResourceHelper.DestroyAndClear(ref grid);
		ResourceHelper.DestroyAndClear(ref gridWithBorder);
		base._DisposeInternal();
	}

	public Building FindBuilding(long ticks)
	{
		return _FindBuilding(ticks);
	}

	/// <summary>
	/// Scans the whole list and keeps the last match. It is null when no building has that id.
	/// </summary>
	private Building _FindBuilding(long ticks)
	{
		Building result = null;
		for (int i = 0; i < buildings.Count; ++i)
		{
			if (buildings[i].BuildingId == ticks)
			{
				result = buildings[i];
			}
		}
		return result;
	}

	/// <summary>
	/// Advances every building to the given time. Storage types that changed refresh their cached
	/// capacity, and the spy, attack and shield flags are recomputed. RecoverStart is reset to
	/// server now on every call, and readiness is refreshed if any building changed.
	/// </summary>
	private void _InvalidateQueue(DateTime httpTime)
	{
		bool invalidAny = false;
		for (int i = 0; i < buildings.Count; i++)
		{
			if (buildings[i].UpdateState(httpTime))
			{
				invalidAny = true;
				switch (buildings[i].BuildingType)
				{
					case 3:
						_GetResourceStorage(nameof(CrystalStorage), 3, ref crystalStorage); break;
					case 4:
						_GetResourceStorage(nameof(MithrilStorage), 4, ref mithrilStorage); break;
					case 18:
						_GetResourceStorage(nameof(GoldStorage), 18, ref goldStorage); break;
				}
			}
		}
		_InvalidateSpy();
		_InvalidateAttack();
		_InvalidateShield();
		RecoverStart = ServerClock.GetServerNow();
		if (invalidAny)
		{
			_InvalidateBuildings();
		}
	}

	private void _InvalidateBuildings()
	{
		for (int i = 0; i < buildings.Count; ++i)
		{
			buildings[i].UpdateNextLevelReadiness();
		}
	}

	/// <summary>
	/// Type-56 buildings never wait for a builder. The busy count is buildings in State 0 or 2 plus
	/// working type-10 buildings, and at least one builder is always assumed. Example: two
	/// builders, with one upgrade and one working type-10 building, is 2 busy, so false.
	/// </summary>
	private bool HasFreeBuilder(long buildingType)
	{
		if (buildingType == 56)
		{
			return true;
		}
		int busy = 0;
		int builders = 0;
		for (int i = 0; i < buildings.Count; ++i)
		{
			Building building = buildings[i];
			if (building.State == 0 || building.State == 2)
			{
				++busy;
			}
			if (building.IsWorking && building.BuildingType == 10)
			{
				++busy;
			}
			if (building.State != -1 && building.BuildingType == 56)
			{
				++builders;
			}
		}
		builders = Math.Max(1, builders);
		return busy < builders;
	}

	/// <summary>
	/// Kinds 1, 2 and 4 share a category cap from the CityHall level table, and each building
	/// counts as its Sprite.MinimumLevel in space units. Other types are capped per type and count 1 each.
	/// Allowed when count + space &lt;= limit. With no hall, no info or no level table, the limit
	/// is 0 and nothing is allowed.
	/// </summary>
	private bool CheckBuildingLimit(MapObjectData info)
	{
		bool result = false;
		Building hall = CityHall;
		if (hall != null && info != null)
		{
			MapObjectData hallInfo = hall.Info;
			int limit = 0;
			if (hallInfo.Levels != null)
			{
				switch (info.Category)
				{
					case 2:
						limit = hallInfo.GetLevelValue(11); break;
					case 1:
						limit = hallInfo.GetLevelValue(1); break;
					case 4:
						limit = hallInfo.GetLevelValue(30); break;
					default:
						limit = hallInfo.GetLevelValue(info.Id); break;
				}
			}

			int count = 0;
			switch (info.Category)
			{
				case 2:
					count = CountBuildingsOfKind(2); break;
				case 1:
					count = CountBuildingsOfKind(1); break;
				case 4:
					count = CountBuildingsOfKind(4); break;
				default:
					count = CountActiveBuildings(info.Id); break;
			}

			// Example: a kind-2 limit of 10 with 8 units used allows a building with MinimumLevel
			// 2 (10 ≤ 10) but not one with 3.
			int space = 1;
			switch (info.Category)
			{
				case 1:
				case 2:
				case 4:
					space = info.Sprite.MinimumLevel; break;
				default:
					space = 1; break;
			}
			result = count + space <= limit;
		}
		return result;
	}

	private void _OnTroopsChanged(object sender, PropertyChangedEventArgs e)
	{
		_InvalidateTroopCount();
	}
	/// <summary>
	/// Any change to the building list rebuilds the grids and rechecks all three storage-full
	/// flags.
	/// </summary>
	private void _OnBuildingsChanged(object sender, CollectionChangedEventArgs e)
	{
		RebuildGrids();
		_UpdateStorageState();
		_UpdateStorageMithrilState();
		_UpdateStorageGoldState();
	}
	private void _OnWoundedTroopsChanged(object sender, PropertyChangedEventArgs e)
	{
		_InvalidateWoundedTroopCount();
	}

	/// <summary>
	/// Keeps the first task with the smallest remaining value, so ties go to the earlier building.
	/// An empty list gives null.
	/// </summary>
	private ElapsedTimeSource _FindEarliest(List<ElapsedTimeSource> tasks, DateTime now)
	{
		ElapsedTimeSource earliest = null;
		long lowest = 0;
		foreach (ElapsedTimeSource task in tasks)
		{
			long remaining = task.ReadValue(now);
			if (earliest == null || remaining < lowest)
			{
				earliest = task;
				lowest = remaining;
			}
		}
		return earliest;
	}

	/// <summary>
	/// Upgrading or healing buildings and working type-10 buildings count as builder tasks,
	/// matching what HasFreeBuilder counts as busy.
	/// </summary>
	private List<ElapsedTimeSource> _GetBuildTasks()
	{
		List<ElapsedTimeSource> tasks = new List<ElapsedTimeSource>();
		for (int i = 0; i < buildings.Count; ++i)
		{
			if (buildings[i].IsUpgrading || buildings[i].IsHealing)
			{
				tasks.Add(new UpgradeHealingTracker(buildings[i]));
			}
			if (buildings[i].IsWorking && buildings[i].BuildingType == 10)
			{
				tasks.Add(new ResearchTimeQuery(buildings[i]));
			}
		}
		return tasks;
	}

	/// <summary>
	/// Working type-7 and type-17 buildings are the tasks that hold sages.
	/// </summary>
	private List<ElapsedTimeSource> _GetTrainTasks()
	{
		List<ElapsedTimeSource> tasks = new List<ElapsedTimeSource>();
		for (int i = 0; i < buildings.Count; ++i)
		{
			if (buildings[i].IsWorking)
			{
				long type = buildings[i].BuildingType;
				if (type == 7 || type == 17)
				{
					tasks.Add(new WorkTimerBinding(buildings[i]));
				}
			}
		}
		return tasks;
	}

	[Singleton] public float BarrackBoostRatio
	{
		get
		{
			float value = 1f;
			// The boost ratio is never below 1, whether it comes from the continent setting or
			// from player bonus 69.
			if (Continent.EnableBarrackBoost)
			{
				value = GameSettings2.Current.BoostMultiplier;
			}
			else
			{
				value = CityBonus.GetBonusValue(69, Player.Current.Bonus);
			}
			return Math.Max(1f, value);
		}
	}
	[Singleton] public int BarrackBoostCost
	{
		get
		{
			// The fixed cost is replaced, when dynamic pricing is on, by a value truncated to int.
			// Example: 3600 × 2 / 60 = 120.
			int cost = GameSettings2.Current.MaxDailyTasks;

			if (GameSettings2.Current.EnableTroopBoostDynamicCost)
			{
				cost = (int)(GameSettings2.Current.LongCooldownSeconds * BarrackBoostRatio / GameSettings2.Current.MapRotationDegrees);
			}
			return cost;
		}
	}

	[Singleton] public bool HasThrone
	{
		get
		{
			bool hasThrone = false;
			Continent continent = Continent;
			// The throne check is true only when the city sits on the continent's recorded tile.
			// It is false when any part of that data is missing.
			if (continent != null && continent.Details != null && continent.Details.jpm != null)
			{
				hasThrone = continent.Details.jpm.X == PosX && continent.Details.jpm.Y == PosY;
			}
			return hasThrone;
		}
	}

	/// <summary>
	/// A point is on the city path when no building or layout block covers it.
	/// </summary>
	public bool CheckCityPath(Point position)
	{
		return !IsOccupied(position);
	}

	public void OnBuildingStateChanged(Building building, long oldState, long newState)
	{
		NotifyStateChanged(building);
	}

	/// <summary>
	/// A working barracks or hospital holds a sage.
	/// </summary>
	public void OnBuildingIsWorkingChanged(Building building)
	{
		// A sage's availability depends on IsWorking, so listeners re-read AvailableSageCount.
		_NotifyPropertyChanged(nameof(AvailableSageCount));
	}

	public void RefreshTroopCapacity(Troop troop)
	{
		// AvailableTroopCapacity is computed on read, so only a notification is needed.
		_NotifyPropertyChanged(nameof(AvailableTroopCapacity));
	}

	public void ReleaseTroopCapacity(Troop troop)
	{
		_NotifyPropertyChanged(nameof(AvailableTroopCapacity));
	}

	/// <summary>
	/// Runs the queues at the current time, which ends the training a speed-up has finished.
	/// </summary>
	public void RunCompleteCurTraining(Building building)
	{
		_InvalidateQueue(ServerClock.GetServerNow());
	}

	/// <summary>
	/// These callbacks forward to CancelConstruction and to SpeedUpUpgrade for the current player.
	/// </summary>
	public void OnCALLBACK_BuildingUpgradeCreate(Building building) { CancelConstruction(building); }
	public void OnCALLBACK_BuildingUpgradeExpedite(Building building) { SpeedUpUpgrade(Player.Current, building); }

	private static void RecalculatePlayerPower()
	{
		Player.Current.RecalculatePower();
	}

	private sealed partial class BuildQueueContext
	{
		/// <summary>
		/// Completes the earliest task, then retries the whole Construct only if a builder is now
		/// free. Otherwise the request is dropped.
		/// </summary>
		internal void RetryConstruct()
		{
			task.Complete(ServerClock.GetServerNow());
			if (placement.city.HasFreeBuilder(placement.buildingType))
			{
				placement.city.Construct(placement.buildingType, placement.x, placement.y);
			}
		}

		internal ElapsedTimeSource task;
		internal PlaceBuildingContext placement;
	}

	private sealed class MoveBuildingContext
	{
		internal Building building;
		internal Player player;
		internal bool confirm;
		internal CityBase city;
	}

	private sealed partial class PlaceBuildingContext
	{
		/// <summary>
		/// The shortage dialog's confirm buys what is missing and builds again.
		/// </summary>
		internal void OnResourcesPurchased()
		{
			ResourceLoot missing = info.Sprite.ComputeShortfall(city);
			city.BuyResource(Player.Current, missing.Crystal, missing.Mithril, missing.Gold);
			city.Construct(buildingType, x, y);
		}

		internal long buildingType;
		internal int x;
		internal int y;
		internal MapObjectData info;
		internal CityBase city;
	}

	private sealed partial class TroopsAddContext
	{
		/// <summary>
		/// New troops change the lord's power.
		/// </summary>
		internal void OnTroopsAdded()
		{
			RecalculatePlayerPower();
		}

		internal Building building;
		internal CityBase city;
	}

	private sealed partial class TrainQueueContext
	{
		internal void RetryTrainTroops()
		{
			task.Complete(ServerClock.GetServerNow());
			if (train.city.AvailableSageCount > 0)
			{
				train.city.TrainTroops(train.building, train.troops);
			}
		}

		internal ElapsedTimeSource task;
		internal TroopTrainContext train;
	}

	private sealed partial class TeleportContext
	{
		internal int itemId;
		internal CityBase city;

		/// <summary>
		/// Removes the marker at the city's old position before PosX and PosY change. On success it
		/// moves the city and focuses the new tile, then refocuses after 0.5 seconds.
		/// </summary>
		internal void OnResponse(MapCellResponse2 response, ManagedSocket socket)
		{
			TeleportResultContext result = new TeleportResultContext();
			result.teleport = this;
			result.response = response;
			ContinentManager.Instance.RemoveMarker(city.MapLocation, 11, 1, StringTable.igx(-474678366));
			if (result.response != null && result.response.Error == null && result.response.Cell != null)
			{
				city.PosX = result.response.Cell.X;
				city.PosY = result.response.Cell.Y;
				city.MapCellID = result.response.Cell.MapCellID;
				MainScene.FocusTileAt(result.response.Cell.Continent,
					new Vector2((float)result.response.Cell.X, (float)result.response.Cell.Y));
				ContinentManager.Instance.UpdateMapCell(result.response.Cell, 1);
				Player.Current.BuyAndConsume(itemId, 1);
				Player.Current.Report.RefreshArmyLists();
				UpdateManager.BeginInvoke(new Action(result.RefocusCity), 0.5f);
			}
		}

		internal void FocusCity()
		{
			MainScene.FocusTileAt(city.Continent, new Vector2((float)city.PosX, (float)city.PosY));
		}

		private sealed partial class TeleportResultContext
		{
			internal void RefocusCity()
			{
				teleport.FocusCity();
			}

			internal MapCellResponse2 response;
			internal TeleportContext teleport;
		}
	}

	private sealed class TroopTrainContext
	{
		internal Building building;
		internal Troop[] troops;
		internal CityBase city;
	}

	private sealed partial class TeleportAltContext
	{
		internal void OnResponse(MapCellResponse2 response, ManagedSocket socket)
		{
			// Both markers are removed before the position is updated, so city.MapLocation still
			// names the old spot.
			ContinentManager.Instance.RemoveMarker(cell.MapLocation, 11, 1, StringTable.igx(-474678366));
			ContinentManager.Instance.RemoveMarker(city.MapLocation, 11, 1, StringTable.igx(-474678366));
			if (response != null && response.Error == null && response.Cell != null)
			{
				city.PosX = response.Cell.X;
				city.PosY = response.Cell.Y;
				city.MapCellID = response.Cell.MapCellID;
				ContinentManager.Instance.UpdateMapCell(response.Cell, 1);
				Player.Current.BuyAndConsume(itemId, 1);
				Player.Current.Report.RefreshArmyLists();
			}
		}

		internal MapCell cell;
		internal int itemId;
		internal CityBase city;
	}

	private sealed partial class UpgradeRetryContext
	{
		/// <summary>
		/// Completes the earliest task, then reruns ConfirmConstruction with the same confirm
		/// choice only if a builder is now free.
		/// </summary>
		internal void RetryConfirmConstruction()
		{
			task.Complete(ServerClock.GetServerNow());
			if (move.city.HasFreeBuilder(move.building.BuildingType))
			{
				move.city.ConfirmConstruction(move.player, move.building, move.confirm);
			}
		}

		internal ElapsedTimeSource task;
		internal MoveBuildingContext move;
	}

	/// <summary>
	/// What the city is shown for; the other names are the callers' names for the same states.
	/// </summary>
	public enum CityState
	{
		Normal,
		Spy,
		Army,
		Remote,
		Layout,
		MergeLayout,
		Tutorial,
		Preview,
		Battle,
		/// <summary>
		/// These aliases share Normal's value, so every check for Normal also matches them.
		/// </summary>
		Upgrading = Normal,
		State_StandBy = Normal,
		Protected = Normal,
	}

	/// <summary>
	/// Listener signatures for the register methods above. Each Invoke call passes arguments in
	/// this order.
	/// </summary>
	public delegate void BuildingUpgradedHandler(Building building, long oldLevel, long newLevel);
	public delegate void TechChangedHandler(BuildingSlot slot, int oldLevel, int newLevel);
	public delegate void TroopsAddedHandler(Troop[] troops, Building building);
	public delegate void BuildingHandler(Building building);
}
