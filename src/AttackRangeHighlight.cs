/*
 * Draws a tile overlay around a target map cell. Every change to visibility or target goes through
 * Refresh, which throws away the previous tiles and rebuilds them, so callers only set state. Two
 * cases draw tiles. When the target is not clear of other cities, a 5x5 map marks the 3x3 block
 * around each neighbouring city cell of type 1 or 22 that is not the player's main city. When the
 * main city has a throne and the target is not clear of protected cities, the whole target
 * rectangle is filled, positioned from the nearest protected city. Otherwise the overlay object is
 * hidden.
 */
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using SH.GUI.Control;
using SH.Model;

public sealed class AttackRangeHighlight : DisposableObject
{
	private AttackRange attackRange;
	private bool visible;
	private MapCell targetCell;
	public AttackRangeHighlight(Transform parent)
	{
		attackRange = ResourceHelper.LoadInstance(StringTable.igx(-474635671)).GetComponent<AttackRange>();
		attackRange.transform.parent = parent;
		// Runs Refresh with no target, so the loaded instance starts inactive.
		SetVisible(false);
	}
	public GameObject GetRangeObject()
	{
		return attackRange.gameObject;
	}
	public bool IsVisible()
	{
		return visible;
	}
	public void SetVisible(bool value)
	{
		visible = value;
		Refresh();
	}
	public MapCell GetTargetCell()
	{
		return targetCell;
	}
	public void SetTargetCell(MapCell cell)
	{
		targetCell = cell;
		Refresh();
	}
	protected override void _DisposeInternal()
	{
		ResourceHelper.DestroyAndClear(ref attackRange.Tiles);
	}
	private void Refresh()
	{
		// Tiles are destroyed first on every call, so a hidden or retargeted overlay never keeps
		// the old map.
		ResourceHelper.DestroyAndClear(ref attackRange.Tiles);
		if (visible && targetCell != null)
		{
			attackRange.gameObject.SetActive(true);
			if (!ContinentManager.Instance.IsClearOfOtherCities(targetCell))
			{
				// Offsets by half the cell size (Dimension) in both x and z, plus 0.01 on the height so
				// the overlay sits just above the ground.
				attackRange.transform.localPosition = ScreenGeometry.GridToWorld(targetCell.MapLocation) + new Vector3(targetCell.Info.Dimension * 0.5f * ScreenGeometry.tileSize, 0.01f, targetCell.Info.Dimension * 0.5f * ScreenGeometry.tileSize);
				attackRange.Tiles = new TileMap(attackRange.transform, attackRange.Grid, 4, 4, 5, 5, ScreenGeometry.tileSize, ScreenGeometry.tileSize);
				for (int x = -1; x <= 1; x++)
				{
					for (int y = -1; y <= 1; y++)
					{
						MapCell neighbour = ContinentManager.Instance.GetMapCell(targetCell.Continent, new Vector2(targetCell.X + x, targetCell.Y + y));
						if (neighbour != null && (neighbour.Type == 1 || neighbour.Type == 22) && neighbour.CityID != Player.Current.MainCity.Id)
						{
							for (int dx = -1; dx <= 1; dx++)
							{
								for (int dy = -1; dy <= 1; dy++)
								{
									// Indices are shifted by 2, so offsets from -2 to 2 land in 0
									// to 4; for x = 1 and dx = 1 the index is 4. The null check
									// stops overlapping 3x3 blocks from placing a second tile in
									// the same slot.
									if (attackRange.Tiles.Tiles[x + dx + 2, y + dy + 2] == null)
									{
										attackRange.Tiles.Tiles[x + dx + 2, y + dy + 2] = new Tile() { TileID = 3 };
									}
								}
							}
						}
					}
				}
			}
			else if (Player.Current.MainCity.HasThrone && !ContinentManager.Instance.IsClearOfProtectedCities(targetCell))
			{
				Continent continent = targetCell.Continent;
				Rectangle area = continent.GetTargetRect(targetCell.X, targetCell.Y);
				MapCell nearest = null;
				// Scans every cell in the target rectangle and keeps the protected type-1 cell
				// with the smallest grid distance to the target. On a tie, the first cell found
				// stays.
				for (long x = area.xMin; x < area.xMax; x++)
				{
					for (long y = area.yMin; y < area.yMax; y++)
					{
						MapCell cell = ContinentManager.Instance.GetMapCellAtWorldPosition(continent.ToWorldPosition(new Vector2(x, y)));
						if (cell != null && cell.Type == 1 && cell.IsProtected)
						{
							if (nearest == null)
							{
								nearest = cell;
							}
							else if (Vector2.Distance(nearest.MapLocation, targetCell.MapLocation) > Vector2.Distance(cell.MapLocation, targetCell.MapLocation))
							{
								nearest = cell;
							}
						}
					}
				}
				// If no protected city is found, Tiles stays null and the object stays active with
				// nothing drawn.
				if (nearest != null)
				{
					// The (X+1)%2 factor adds the Dimension offset only on even coordinates.
					attackRange.transform.localPosition = ScreenGeometry.GridToWorld(nearest.MapLocation) + new Vector3(nearest.Info.Dimension * ((nearest.X + 1) % 2) * ScreenGeometry.tileSize, 0.01f, nearest.Info.Dimension * ((nearest.Y + 1) % 2) * ScreenGeometry.tileSize);
					attackRange.Tiles = new TileMap(attackRange.transform, attackRange.Grid, 4, 4, (int)area.Width, (int)area.Height, ScreenGeometry.tileSize, ScreenGeometry.tileSize);
					for (int column = 0; column < area.Width; column++)
					{
						for (int row = 0; row < area.Height; row++)
						{
							attackRange.Tiles.Tiles[column, row] = new Tile() { TileID = 3 };
						}
					}
				}
			}
			else
			{
				attackRange.gameObject.SetActive(false);
			}
			// Tiles is null here when no protected city was found or when the object was just
			// hidden, so only a freshly built map is updated and moved to the overlay origin.
			if (attackRange.Tiles != null)
			{
				attackRange.Tiles.UpdateTileMap();
				attackRange.Tiles.TileObject.transform.localPosition = Vector3.zero;
			}
		}
		else
		{
			attackRange.gameObject.SetActive(false);
		}
	}
}
