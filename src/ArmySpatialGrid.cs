/*
 * Sorts army units into a uniform grid of square cells, so that range queries only check units in
 * nearby cells. AddArmy records each unit's cell in a dictionary and subscribes to its
 * PropertyChanged. On any property change, the handler recomputes the cell and moves the unit when
 * the cell differs. FindArmiesInRange walks the cells under the query square and then filters by
 * exact distance and side. A unit whose cell index falls outside the grid is still tracked in the
 * dictionary but sits in no cell list, so queries cannot find it. Disposal unsubscribes every
 * tracked unit.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;

/// <summary>
/// 暫定 碰撞物體快取
/// </summary>
public sealed class ArmySpatialGrid : DisposableObject
{
    private int columns;

    private int rows;

    private Fix64 cellSize;

    private Fix64 offsetX;

    private Fix64 offsetY;

    /// <summary>
    /// Each cell list is null until GetCell first touches that index.
    /// </summary>
    private List<IArmyUnit>[,] cells;

    /// <summary>
    /// Holds the last computed cell per unit, even when that cell lies outside the grid, so removal
    /// and moves know which list to leave.
    /// </summary>
    private Dictionary<IArmyUnit, Point> armyCells;

    public ArmySpatialGrid(int width, int height, int size, int originX, int originY)
    {
        // The extra column and row cover positions lying exactly at the far edge: width 1000 and
        // size 100 give 11 columns, so index 10 exists.
        columns = width / size + 1;
        rows = height / size + 1;
        cellSize = (Fix64)size;
        // The offsets are added to positions before dividing, which shifts the grid origin: with
        // originX 500, X = -500 maps to column 0.
        offsetX = (Fix64)originX;
        offsetY = (Fix64)originY;

        cells = new List<IArmyUnit>[columns, rows];
        armyCells = new Dictionary<IArmyUnit, Point>();
    }

    public void AddArmy(IArmyUnit army)
    {
        // A unit that is already tracked is ignored, which avoids a second list entry and a double
        // event subscription.
        if (!armyCells.ContainsKey(army))
        {
            int x = (int)((army.Position.X + offsetX) / cellSize);
            int y = (int)((army.Position.Y + offsetY) / cellSize);
            Point point = new Point(x, y);
            armyCells.Add(army, point);
            AddToCell(army, point);
            army.PropertyChanged += OnArmyPropertyChanged;
        }
    }

    public void RemoveArmy(IArmyUnit army)
    {
        if (armyCells.ContainsKey(army))
        {
            Point point = armyCells[army];
            RemoveFromCell(army, point);
            armyCells.Remove(army);
            army.PropertyChanged -= OnArmyPropertyChanged;
        }
    }

    /// <summary>
    /// Scans every cell the square of side 2*radius touches, then keeps only armies strictly inside
    /// the circle that also pass MatchesTargetKind(side).
    /// </summary>
    public List<IArmyUnit> FindArmiesInRange(int side, Fix64Point position, Fix64 radius)
    {
        int i;
        List<IArmyUnit> list;
        int x;
        int y;
        // The bounds cover the square around the circle: X 250, offset 0, radius 60 and cell size
        // 100 give columns 1 to 3; indices off the grid come back null from GetCell and are
        // skipped.
        int minX = (int)((position.X + offsetX - radius) / cellSize);
        int maxX = (int)((position.X + offsetX + radius) / cellSize);
        int minY = (int)((position.Y + offsetY - radius) / cellSize);
        int maxY = (int)((position.Y + offsetY + radius) / cellSize);
        List<IArmyUnit> result = new List<IArmyUnit>();
        for (x = minX; x <= maxX; x = x + 1)
        {
            for (y = minY; y <= maxY; y = y + 1)
            {
                list = GetCell(x, y);
                if (list != null)
                {
                    for (i = 0; i < list.Count; i = i + 1)
                    {
                        // The comparison is strict, so a unit at exactly the radius is excluded;
                        // it must also satisfy its own MatchesTargetKind for the given side.
                        if (Fix64Point.Distance(position, list[i].Position) < radius && list[i].ArmyUnitInfo.MatchesTargetKind(side))
                        {
                            result.Add(list[i]);
                        }
                    }    
                }
            }
        }
        return result;
    }

    private void AddToCell(IArmyUnit army, Point point)
    {
        List<IArmyUnit> list = GetCell(point);
        if (list != null && !list.Contains(army))
        {
            list.Add(army);
        }
    }

    private void RemoveFromCell(IArmyUnit army, Point point)
    {
        List<IArmyUnit> list = GetCell(point);
        if (list != null)
        {
            list.Remove(army);
        }
    }

    private List<IArmyUnit> GetCell(Point point)
    {
        return GetCell((int)point.X, (int)point.Y);
    }

    /// <summary>
    /// Returns a list at the specified index, creating the list if necessary
    /// </summary>
    private List<IArmyUnit> GetCell(int x, int y)
    {
        List<IArmyUnit> list = null;
        // Queries also create empty lists in any in-grid cell they touch, not only additions.
        if (0 <= x && x < columns && 0 <= y && y < rows)
        {
            list = cells[x, y];
            if (list == null)
            {
                cells[x, y] = list = new List<IArmyUnit>();
            }
        }
        return list;
    }

    private void OnArmyPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        IArmyUnit army = sender as IArmyUnit;
        Point point;
        // Senders that are no longer tracked, such as removed units, are ignored; any property
        // change triggers the cell check, but only a changed cell index causes work.
        if (army != null && armyCells.TryGetValue(army, out point))
        {
            int x = (int)((army.Position.X + offsetX) / cellSize);
            int y = (int)((army.Position.Y + offsetY) / cellSize);
            if (x != point.X || y != point.Y)
            {
                RemoveFromCell(army, point);
                point.X = x;
                point.Y = y;
                AddToCell(army, point);
                // The updated point is written back so the next move or removal uses the new cell.
                armyCells[army] = point;
            }
        }
    }

    protected override void _DisposeInternal()
    {
        // Unsubscribing stops disposed grids from receiving position updates from units that are
        // still alive.
        foreach (var key in armyCells.Keys) // 解除事件绑定并释放
        {
            key.PropertyChanged -= OnArmyPropertyChanged;
        }
        armyCells.Clear();
        cells = null;
    }
}
