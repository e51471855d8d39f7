using System;
using System.Collections.Generic;
using Mineria.Data;
using SH.Model;
using UnityEngine;

/// <summary>
/// The map cells and armies known on the world map, kept by id and raised as collection changes
/// to the map views, with the view rectangle and the selected cell. Cells are looked up by
/// continent and local position or by world position. Markers are cells of their own (type and
/// level pick the prefab) beside the cell they mark.
/// </summary>
public sealed class ContinentManager : ObservableEntity
{
	private static ContinentManager s_instance;

	private TimestampBasedCache<MapCell> _cells = new TimestampBasedCache<MapCell>(true);
	private TimestampBasedCache<Army> _armies = new TimestampBasedCache<Army>(true);
	private Rectangle _viewRect;
	private MapCell _selectedMapCell;

	public static ContinentManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new ContinentManager();
			}
			return s_instance;
		}
	}

	public static void Release()
	{
		if (s_instance != null)
		{
			ResourceHelper.DestroyAndClear(ref s_instance._cells);
			ResourceHelper.DestroyAndClear(ref s_instance._armies);
			s_instance = null;
		}
	}

	/// <summary>
	/// Removes the known armies with the given ids.
	/// </summary>
	public static void CleanUpReports(IEnumerable<string> armyIds)
	{
		if (s_instance != null)
		{
			foreach (string id in armyIds)
			{
				Army army = s_instance._armies[id];
				if (army != null)
				{
					s_instance.UpdateArmy(new Army { ArmyID = id, State = Army.ARMY_STATE_DISMISSED, LastUpdate = army.LastUpdate.AddTicks(1) });
				}
			}
		}
	}

	/// <summary>
	/// While enabled, the view rectangle decides which continents are subscribed to.
	/// </summary>
	public bool IsEnabled { get; set; }

	public Rectangle ViewRect
	{
		get { return _viewRect; }
		set
		{
			_viewRect = value;
			if (IsEnabled && value != null && WorldMap.Current != null)
			{
				foreach (Continent continent in WorldMap.Current.Continents)
				{
					if (continent.BoundingBox.IsOverlapped(value))
					{
						continent.Subscribe();
					}
					else
					{
						continent.Unsubscribe();
					}
				}
			}
			_NotifyPropertyChanged("ViewRect");
		}
	}

	public MapCell SelectedMapCell
	{
		get { return _selectedMapCell; }
	}

	/// <summary>
	/// Starts a map view with no cell selected.
	/// </summary>
	public void Initialize()
	{
		_SetSelectedMapCell(null);
	}

	/// <summary>
	/// Drops every cell and army and asks again for the subscribed continents.
	/// </summary>
	public void Refresh()
	{
		ClearMapCells();
		ClearArmies();
		if (WorldMap.Current != null)
		{
			foreach (Continent continent in WorldMap.Current.Continents)
			{
				if (continent.NotificationSubscribed)
				{
					continent.SetSubscription(true);
				}
			}
		}
	}

	/// <summary>
	/// Tells the listeners that anything may have changed.
	/// </summary>
	public void AfterUpdate()
	{
		_NotifyPropertyChanged(string.Empty);
	}

	#region Map cells
	public void AddMapCellsChangedHandler(EventHandler<CollectionChangedEventArgs> handler)
	{
		_cells.CollectionChanged += handler;
	}

	public void RemoveMapCellsChangedHandler(EventHandler<CollectionChangedEventArgs> handler)
	{
		_cells.CollectionChanged -= handler;
	}

	/// <summary>
	/// Removes every cell.
	/// </summary>
	public void ClearMapCells()
	{
		_cells.Clear();
	}

	/// <summary>
	/// Applies a cell change: MapCell.MAP_CELL_CHANGE_REMOVE removes the cell, any other change
	/// adds it or assigns it into the known cell.
	/// </summary>
	public void UpdateMapCell(MapCell cell, int change)
	{
		cell.ChangeType = change;
		if (change == MapCell.MAP_CELL_CHANGE_REMOVE)
		{
			_cells.RemoveItem(cell);
			// Only the removed cell itself is deselected: a selected land cell is never known.
			if (_selectedMapCell != null && _selectedMapCell.MapCellID == cell.MapCellID && _cells[cell.MapCellID] == null)
			{
				_SetSelectedMapCell(null);
			}
		}
		else
		{
			_cells.UpdateItem(cell);
		}
	}

	/// <summary>
	/// The known cell at a continent's local position, or null.
	/// </summary>
	public MapCell GetMapCell(Continent continent, Vector2 position)
	{
		return continent == null ? null : _cells[MapCell.CreateMapCellID(continent.Id, (int)position.x, (int)position.y)];
	}

	/// <summary>
	/// The known cell at a world position, or null.
	/// </summary>
	public MapCell GetMapCellAtWorldPosition(Vector2 position)
	{
		Continent continent = WorldMap.Current.GetContinentAt((int)position.x, (int)position.y);
		return GetMapCell(continent, continent == null ? position : continent.ToLocalPosition(position));
	}

	/// <summary>
	/// Selects the known cell at a world position; where no cell is known, a land cell there, as
	/// IsReachable counts it (none outside every continent).
	/// </summary>
	public void SelectMapCellAt(Vector2 position)
	{
		_SetSelectedMapCell(GetMapCellAtWorldPosition(position) ?? _CreateMarker(position, MapCell.MAP_CELL_TYPE_LAND, 1, string.Empty));
	}

	/// <summary>
	/// False when a city other than the player's main city stands on the cell or next to it.
	/// </summary>
	public bool IsClearOfOtherCities(MapCell cell)
	{
		for (int x = -1; x <= 1; x++)
		{
			for (int y = -1; y <= 1; y++)
			{
				MapCell neighbour = GetMapCell(cell.Continent, new Vector2(cell.X + x, cell.Y + y));
				if (neighbour != null && (neighbour.Type == MapCell.MAP_CELL_TYPE_CITY || neighbour.Type == MapCell.MAP_CELL_TYPE_THRONE) && neighbour.CityID != Player.Current.MainCity.Id)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// False when a protected city stands in the cell's target rectangle.
	/// </summary>
	public bool IsClearOfProtectedCities(MapCell cell)
	{
		Continent continent = cell.Continent;
		Rectangle area = continent.GetTargetRect(cell.X, cell.Y);
		for (long x = area.xMin; x < area.xMax; x++)
		{
			for (long y = area.yMin; y < area.yMax; y++)
			{
				MapCell other = GetMapCell(continent, new Vector2(x, y));
				if (other != null && other.Type == MapCell.MAP_CELL_TYPE_CITY && other.IsProtected)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// True when no known cell other than empty land stands at the continent's local position.
	/// </summary>
	public bool IsReachable(Continent continent, Vector2 position)
	{
		MapCell cell = GetMapCell(continent, position);
		return cell == null || cell.Type == MapCell.MAP_CELL_TYPE_LAND;
	}

	/// <summary>
	/// Puts a marker cell of the given type and level at a world position; name tells markers at
	/// one position apart.
	/// </summary>
	public void AddMarker(Vector2 position, int type, int level, string name)
	{
		MapCell marker = _CreateMarker(position, type, level, name);
		if (marker != null)
		{
			UpdateMapCell(marker, MapCell.MAP_CELL_CHANGE_NEW);
		}
	}

	public void RemoveMarker(Vector2 position, int type, int level, string name)
	{
		MapCell marker = _CreateMarker(position, type, level, name);
		if (marker != null)
		{
			UpdateMapCell(marker, MapCell.MAP_CELL_CHANGE_REMOVE);
		}
	}

	private MapCell _CreateMarker(Vector2 position, int type, int level, string name)
	{
		MapCell marker = null;
		Continent continent = WorldMap.Current.GetContinentAt((int)position.x, (int)position.y);
		if (continent != null)
		{
			Vector2 local = continent.ToLocalPosition(position);
			marker = MapCell.Create(type, (int)local.x, (int)local.y, level, continent.Id);
			marker.MapCellID += name;
			marker.LastUpdate = DateTime.UtcNow;
		}
		return marker;
	}

	private void _SetSelectedMapCell(MapCell cell)
	{
		_SetProperty("SelectedMapCell", ref _selectedMapCell, cell);
	}
	#endregion

	#region Armies
	public void AddArmiesChangedHandler(EventHandler<CollectionChangedEventArgs> handler)
	{
		_armies.CollectionChanged += handler;
	}

	public void RemoveArmiesChangedHandler(EventHandler<CollectionChangedEventArgs> handler)
	{
		_armies.CollectionChanged -= handler;
	}

	/// <summary>
	/// Removes every army.
	/// </summary>
	public void ClearArmies()
	{
		_armies.Clear();
	}

	/// <summary>
	/// Adds or assigns an army, also into its continent's marching armies; a dismissed army
	/// (Army.ARMY_STATE_DISMISSED) is removed from both.
	/// </summary>
	public void UpdateArmy(Army army)
	{
		Continent continent = army.Continent;
		if (army.State == Army.ARMY_STATE_DISMISSED)
		{
			_armies.RemoveItem(army);
			if (continent != null)
			{
				continent.MarchingArmies.RemoveItem(army);
			}
		}
		else
		{
			_armies.UpdateItem(army);
			if (continent != null)
			{
				continent.MarchingArmies.UpdateItem(_armies[army.ArmyID] ?? army);
			}
		}
	}

	/// <summary>
	/// Updates the army and shows the message that came with it, if any.
	/// </summary>
	public void UpdateArmyWithMessage(Army army, string message)
	{
		UpdateArmy(army);
		if (!string.IsNullOrEmpty(message))
		{
			MessageDialog2.ShowMessage(message);
		}
	}

	/// <summary>
	/// True when the cell the army stands on is under attack.
	/// </summary>
	public bool IsArmyCellUnderAttack(Army army)
	{
		MapPoint point = army.CurrentMapPoint;
		MapCell cell = GetMapCell(point.mapService, (Vector2)(PointF)point);
		return cell != null && cell.IsUnderAttack;
	}
	#endregion
}
