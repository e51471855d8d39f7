/*
 * Shows a grid of tiles around one map cell and marks each surrounding square by whether
 * ContinentManager reports it reachable from the cell's continent. Both setters rebuild at once,
 * so any change to shown or cell discards the old tiles and draws them again; when hidden or
 * without a cell, the range object is deactivated. Disposal destroys the tile map.
 */
using System;
using Mineria.Data;
using SH.GUI.Control;
using SH.Model;
using Mineria.GUI;
using UnityEngine;

public sealed class AttackRangeOverlay : DisposableObject
{
  public AttackRangeOverlay(Transform parent)
  {
    // Loads the range instance once, parents it under the given transform and starts hidden.
    this.attackRange = ResourceHelper.LoadInstance(StringTable.Get(-474635671)).GetComponent<AttackRange>();
    this.attackRange.transform.parent = parent;
    this.SetShown(false);
  }

  public GameObject GetRangeObject()
  {
    return this.attackRange.gameObject;
  }

  public bool IsShown()
  {
    return this.shown;
  }

  public void SetShown(bool value)
  {
    this.shown = value;
    this.UpdateRange();
  }

  public MapCell GetCell()
  {
    return this.cell;
  }

  public void SetCell(MapCell value)
  {
    this.cell = value;
    this.UpdateRange();
  }

  protected override void _DisposeInternal()
  {
    ResourceHelper.DestroyAndClear<TileMap>(ref this.attackRange.Tiles);
  }

  private void UpdateRange()
  {
    ResourceHelper.DestroyAndClear<TileMap>(ref this.attackRange.Tiles);
    if (this.shown && this.cell != null)
    {
      this.attackRange.gameObject.SetActive(true);
      // Ring width in tiles is half the bonus level, rounded down by integer division: bonus level
      // 5 gives 2.
      int num = CityBonus.GetBonusLevel(37, Player.Current.Bonus) / 2;
      // Centres the overlay on the cell's footprint by adding half its dimension in tiles on x and
      // z; the 0.01 on y lifts it slightly above the grid height.
      this.attackRange.transform.localPosition = ScreenGeometry.GridToWorld(this.cell.MapLocation) + new Vector3((float)this.cell.Info.Dimension * 0.5f * ScreenGeometry.tileSize, 0.01f, (float)this.cell.Info.Dimension * 0.5f * ScreenGeometry.tileSize);
      // The tile map spans the cell plus the ring on every side: a cell of dimension 2 with a ring
      // of 2 gives 6 by 6 tiles.
      this.attackRange.Tiles = new TileMap(this.attackRange.transform, this.attackRange.Grid, 4, 4, this.cell.Info.Dimension + num * 2, this.cell.Info.Dimension + num * 2, ScreenGeometry.tileSize, ScreenGeometry.tileSize);
      // Loop coordinates run from -num to dimension + num - 1 relative to the cell's corner, and
      // adding num to them indexes the tile array from 0.
      for (int i = -num; i < this.cell.Info.Dimension + num; i++)
      {
        for (int j = -num; j < this.cell.Info.Dimension + num; j++)
        {
          Vector2 key = new Vector2((float)(this.cell.X + i), (float)(this.cell.Y + j));
          // Squares inside the cell itself get no tile, leaving the cell's own footprint empty.
          if (!this.cell.Contains(key))
          {
            bool reachable = ContinentManager.Instance.IsReachable(this.cell.Continent, key);
            if (this.attackRange.Tiles.Tiles[i + num, j + num] == null)
            {
              this.attackRange.Tiles.Tiles[i + num, j + num] = new Tile();
            }
            if (reachable)
            {
              this.attackRange.Tiles.Tiles[i + num, j + num].TileID = 0;
            }
            else
            {
              this.attackRange.Tiles.Tiles[i + num, j + num].TileID = 3;
            }
          }
        }
      }
      // Tiles show only after UpdateTileMap; the tile object is then reset to the overlay's
      // origin.
      this.attackRange.Tiles.UpdateTileMap();
      this.attackRange.Tiles.TileObject.transform.localPosition = Vector3.zero;
    }
    else
    {
      this.attackRange.gameObject.SetActive(false);
    }
  }

  private AttackRange attackRange;

  private bool shown;

  private MapCell cell;
}
