/*
 * Loads the map cells of one sector of a continent and reports when they are ready. Create builds
 * the sector and starts a load, and Refresh picks the source: cells built locally from world map
 * data, nothing for a tutorial continent, or a server request whose reply is assigned in
 * OnBlockLoaded. loadState is shared between the loading path and the reply handler under a lock
 * on this object. Callers watch the sector's cell and army caches through the subscribe methods.
 */
using Mineria;
using Mineria.Data;
using Mineria.GUI;
using SH;
using SH.GUI.Dialog;
using SH.Model;
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class MapCellLoader : DisposableObject
{
	private MapSector block;

	/// <summary>
	/// -1 means never loaded, 2 waiting for the server, 0 ready; IsReady is true only at 0.
	/// </summary>
	private int loadState;

	private MapCellLoader(Continent A_0, int A_1, int A_2)
	{
		loadState = -1;
		block = new MapSector
		{
			X = A_1,
			Y = A_2
		};
		block.Parent = A_0;
	}

	public MapSector Block
	{
		get
		{
			return block;
		}
	}

	public void SubscribeToCellsChanged(EventHandler<CollectionChangedEventArgs> A_0)
	{
		block.MapCellCache.CollectionChanged += A_0;
	}

	public void UnsubscribeFromCellsChanged(EventHandler<CollectionChangedEventArgs> A_0)
	{
		block.MapCellCache.CollectionChanged -= A_0;
	}

	public void SubscribeToUnitsChanged(EventHandler<CollectionChangedEventArgs> A_0)
	{
		block.ArmyCache.CollectionChanged += A_0;
	}

	public void UnsubscribeFromUnitsChanged(EventHandler<CollectionChangedEventArgs> A_0)
	{
		block.ArmyCache.CollectionChanged -= A_0;
	}

	public bool IsReady
	{
		get
		{
			return loadState == 0;
		}
	}

	public static MapCellLoader Create(Continent A_0, int A_1, int A_2)
	{
		MapCellLoader loader = new MapCellLoader(A_0, A_1, A_2);
		loader.Refresh(true);
		return loader;
	}

	public void Refresh(bool A_0)
	{
		lock (this)
		{
			// Without the force flag a sector that has loaded or is loading is left alone; a
			// tutorial sector is never marked ready.
			if (loadState == -1 || A_0)
			{
				if (block != null)
				{
					if (block.Parent.IsWorldMap)
					{
						LoadWorldMap();
					}
					else if (block.Parent.IsTutorial)
					{
						LoadTutorial();
					}
					else
					{
						LoadFromServer();
					}
				}
			}
		}
	}

	private void LoadFromServer()
	{
		loadState = 2;
		ServerRequest<LordInfoRequest, MapCellResponse2> request = new Record400Table().WithRequest(new LordInfoRequest
		{
			PlayerName = block.Parent.Id,
			Season = block.X,
			Count = block.Y
		});
		// Adds OnBlockLoaded to any handler the request already has instead of replacing it.
		request.SetDeferredHandler(request.GetDeferredHandler() + OnBlockLoaded);
	}

	private void LoadTutorial()
	{
	}

	private void LoadWorldMap()
	{
		MapObject mapObject = MapObject.FindByIndex(16, 1);
		List<MapCell> list = new List<MapCell>();
		// Each sector covers a 32 by 32 area of world map units, so sector (2, 1) starts at (64,
		// 32).
		Rectangle blockArea = new Rectangle((long)(block.X * 32), (long)(block.Y * 32), 32L, 32L);
		for (int i = 0; i < WorldMap.Current.Continents.Length; i++)
		{
			Continent continent = WorldMap.Current.Continents[i];
			int x = (int)(continent.DisplayX * mapObject.Dimension);
			int y = (int)(continent.DisplayY * mapObject.Dimension);
			if (blockArea.Contains((long)x, (long)y) && !continent.IsSystem)
			{
				// Hidden kingdoms and system continents get no cell.
				if (continent.Details != null && continent.Details.IsKingdomHidden)
				{
					continue;
				}
				int level = continent.Details != null ? continent.Details.jpb : 1;
				MapCell kingdomCell = MapCell.Create(16, x, y, level, block.Parent.Id);
				if (continent.Details != null)
				{
					kingdomCell.LastUpdate = continent.Details.jos;
				}
				kingdomCell.CityID = continent.Id;
				list.Add(kingdomCell);
			}
		}
		if (WorldMap.Current.mapCell != null)
		{
			Point home = new Point(WorldMap.Current.mapCell.X, WorldMap.Current.mapCell.Y);
			// From here mapObject is the home cell's Info, so the main city position below uses
			// its Dimension rather than that of the object found at the start.
			mapObject = WorldMap.Current.mapCell.Info;
			if (blockArea.Contains(home.X * mapObject.Dimension, home.Y * mapObject.Dimension))
			{
				MapCell homeCell = MapCell.Create(WorldMap.Current.mapCell.Type, (int)(home.X * mapObject.Dimension), (int)(home.Y * mapObject.Dimension), WorldMap.Current.mapCell.Level, block.Parent.Id);
				homeCell.LastUpdate = DateTime.UtcNow;
				list.Add(homeCell);
			}
		}
		CityBase mainCity = Player.Current.MainCity;
		Vector2 position = mainCity.Continent.ToWorldPosition(new Vector2((float)mainCity.PosX, (float)mainCity.PosY));
		// The city's world position is divided by the map size, shifted by the continent offset
		// and scaled by Dimension, the same units the continents use.
		position.x = (position.x / WorldMap.Current.mapWidth + mainCity.Continent.OffsetX) * mapObject.Dimension;
		position.y = (position.y / WorldMap.Current.mapHeight + mainCity.Continent.OffsetY) * mapObject.Dimension;
		if (blockArea.Contains(position))
		{
			MapCell cityCell = MapCell.Create(15, (int)position.x, (int)position.y, 3, block.Parent.Id);
			cityCell.MapCellID += "9999";
			list.Add(cityCell);
		}
		block.MapCellsArray = list.ToArray();
		loadState = 0;
	}

	protected override void _DisposeInternal()
	{
		ResourceHelper.DestroyAndClear(ref block);
	}

	private void OnBlockLoaded(MapCellResponse2 A_0, ManagedSocket A_1)
	{
		lock (this)
		{
			// The sector becomes ready even when the reply is null or an error; only an error-free
			// reply replaces its cells.
			loadState = 0;
			if (A_0 != null && A_0.Error == null && block != null)
			{
				block.Assign(A_0.Sender);
			}
		}
	}
}
