/*
 * Draws a ground layer with one tile for each built cell of a route model, giving every new tile a
 * random flip, offset and quarter-turn rotation. Any property change on the route, as well as
 * construction itself, queues a rebuild through UpdateManager instead of running it at once, and
 * the queued call is skipped once the object is disposed. A rebuild touches only the cells whose
 * built state changed, so existing tiles keep their random look, and the mesh is refreshed only
 * when something changed.
 */
using System;
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using UnityEngine;

public sealed class RandomTileBackground : DisposableObject
{
   private Transform parentTransform;

   private Material material;

   private TileMap tileMap;

   private IPathRoute route;

   public RandomTileBackground(Transform parent, IPathRoute model, Material mat)
   {
      parentTransform = parent;
      material = mat;

      route = model;

      // The map is built from GetStartIndex and GetEndIndex, which RebuildTiles also uses as its
      // column and row bounds, with tiles twice the screen tile size.
      tileMap = new TileMap(parentTransform, material, 1, 1, route.GetStartIndex(), route.GetEndIndex(), ScreenGeometry.tileSize * 2f, ScreenGeometry.tileSize * 2f);

      var notifer = route as INotifyPropertyChanged;
      if (notifer != null)
      {
         notifer.PropertyChanged += OnRouteChanged;
      }

      // The first rebuild goes through the same deferred path.
      OnRouteChanged(this, null);
   }

   /// <summary>
   /// Area发生变化时，更新整块地面的显示效果
   /// </summary>
   private void OnRouteChanged(object sender, PropertyChangedEventArgs e)
   {
      UpdateManager.BeginInvoke(DeferredRebuild);
   }

   public void RebuildTiles()
   {
      var builded = false;
      // Rows run to GetEndIndex and columns to GetStartIndex; Tiles is indexed [col, row].
      for (var row = 0; row < route.GetEndIndex(); row++)
      {
         for (var col = 0; col < route.GetStartIndex(); col++)
         {
            if (route.IsTileBuilt(col, row))
            {
               // 该地块建设完成，更新显示效果
               if (tileMap.Tiles[col, row] == null)
               {
                  tileMap.Tiles[col, row] = new Tile();

                  tileMap.Tiles[col, row].TileID = 0;
                  tileMap.Tiles[col, row].Scale = 2f;
                  tileMap.Tiles[col, row].FlipX = UnityEngine.Random.Range(0, 2) == 0;
                  tileMap.Tiles[col, row].FlipY = UnityEngine.Random.Range(0, 2) == 0;


                  // The offset on each axis is one of 0, 0.05, 0.1, 0.15 or 0.2.
                  tileMap.Tiles[col, row].Offset = new Vector2(UnityEngine.Random.Range(0, 5) * 0.05f,
                                                           UnityEngine.Random.Range(0, 5) * 0.05f);

                  switch (UnityEngine.Random.Range(0, 4))
                  {
                     case 0:
                        tileMap.Tiles[col, row].Rotation = Tile.ROTATION.ClockWise_0;
                        break;
                     case 1:
                        tileMap.Tiles[col, row].Rotation = Tile.ROTATION.ClockWise_90;
                        break;
                     case 2:
                        tileMap.Tiles[col, row].Rotation = Tile.ROTATION.ClockWise_180;
                        break;
                     case 3:
                        tileMap.Tiles[col, row].Rotation = Tile.ROTATION.ClockWise_270;
                        break;
                  }

                  builded = true;
               }
            }
            else
            {
               // A cell that is no longer built loses its tile, which also counts as a change.
               if (tileMap.Tiles[col, row] != null)
               {
                  tileMap.Tiles[col, row] = null;
                  builded = true;
               }
            }
         }
      }

      if (builded)
      {
         tileMap.UpdateTileMap();

         tileMap.TileObject.GetComponent<Renderer>().sortingLayerName = "MapObstruction";
      }
   }

   protected override void _DisposeInternal()
   {
      var notifer = route as INotifyPropertyChanged;
      if (notifer != null)
      {
         notifer.PropertyChanged -= OnRouteChanged;
      }

      ResourceHelper.DestroyAndClear(ref tileMap);
   }

   /// <summary>
   /// The queued call can run after disposal, so IsDisposed is checked before rebuilding.
   /// </summary>
   private void DeferredRebuild()
   {
      if (!IsDisposed)
      {
         RebuildTiles();
      }
   }
}
