/*
 * Holds the world layout, which is loaded from and saved to persistent storage under the key
 * "Continents". It merges the base, kingdom and system continent arrays and offers lookups by id,
 * by faction and by map coordinate. It also lazily computes world, world-map and tutorial
 * boundaries. Setting or first loading Current runs ProcessContinents, which replaces the merged
 * list and drops the id and grid caches so they rebuild. Each lazy cache is built under a lock on
 * the instance with a second null check inside.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;

public sealed class WorldMap
{
	[StringKey("A")]
	public string nameText;

	[StringKey("B")]
	public Continent[] baseContinents;

	[StringKey("C")]
	public string codeText;

	[StringKey("D")]
	public int mapWidth;

	[StringKey("E")]
	public int mapHeight;

	[StringKey("F")]
	public int sectionColumns;

	[StringKey("G")]
	public int sectionRows;

	[StringKey("H")]
	public int columnCount;

	[StringKey("I")]
	public int rowCount;

	[StringKey("J")]
	public string regionText;

	[StringKey("L")]
	public Continent[] kingdomContinents;

	[StringKey("N")]
	public int columnSpacing = 2;

	[StringKey("O")]
	public int rowSpacing = 2;

	[StringKey("P")]
	public Continent[] systemContinents;

	[StringKey("Q")]
	public SH.Model.MapCell mapCell;

	[StringKey("Q")]
	public string mapCellText;

	[Singleton]
	private Continent[] _Continents;

	/// <summary>
	/// Merges base, kingdom and system continents in that order, skipping null groups;
	/// ProcessContinents later overwrites this cache with its own list.
	/// </summary>
	[Singleton]
	public Continent[] Continents
	{
		get { if (_Continents == null)
		{
			lock (this)
			{
				if (_Continents == null)
				{
					var lists = new List<Continent>();
					if (baseContinents != null)
						lists.AddRange(baseContinents);

					if (kingdomContinents != null)
						lists.AddRange(kingdomContinents);

					if (systemContinents != null)
						lists.AddRange(systemContinents);

					_Continents = lists.ToArray(); 
				}
			}
		}
			return _Continents; }
	}

	[Singleton]
	public int DefaultContinentSectionWidth
	{
		get
		{
			// Integer division: a mapWidth of 1000 over 3 section columns gives 333, and 0 columns
			// throws DivideByZeroException.
			return mapWidth / sectionColumns;
		}
	}

	[Singleton]
	public int DefaultContinentSectionHeight
	{
		get
		{
			return mapHeight / sectionRows;
		}
	}

	[Singleton]
	private static WorldMap _Current;

	[Singleton]
	public static WorldMap Current
	{
		get
		{
			// A load that returns null leaves _Current null, so the next access tries to load
			// again.
			if (_Current == null)
			{
				_Current = AppEnvironment.LoadPersistent<WorldMap>("Continents");
				if (_Current != null)
					_Current.ProcessContinents();
			}
			return _Current;
		}
		set
		{
			// Null is ignored; a new map is saved under the same key and then processed.
			if (value != null)
			{
				_Current = value;
				AppEnvironment.SavePersistent(_Current, "Continents");
				_Current.ProcessContinents();
			}
		}
	}

	[Singleton]
	private Continent _Default;

	[Singleton]
	public Continent Default
	{
		// FindContinent(null) returns _Default, which FindContinent sets to the last enabled
		// continent while it builds its map, so a value set here before that build is replaced.
		get { return FindContinent(null); }
		set
		{
			if (Default != value)
			{
				this._Default = value;
			}
		}
	}

	public Continent GetContinentById(string continentID)
	{
		// Only the prefix returned by Continent.GetIdPrefix is looked up.
		return FindContinent(Continent.GetIdPrefix(continentID));
	}

	[Singleton]
	private Dictionary<string, Continent> map;
	public Continent FindContinent(string continentID)
	{
		// Dictionary.Add throws when two continents share an Id; a null or empty id returns the
		// default continent instead of looking it up.
		if (map == null)
		{
			lock (this)
			{
				if (map == null)
				{
					map = new Dictionary<string, Continent>();
					for (int i = 0; i < Continents.Length; ++i)
					{
						map.Add(Continents[i].Id, Continents[i]);

						if (Continents[i].IsEnabled)
						{
							_Default = Continents[i];
						}
					}
				}
			}
		}

		Continent res = null;
		if (!string.IsNullOrEmpty(continentID))
		{
			map.TryGetValue(continentID, out res);
		}
		else
		{
			res = _Default;
		}
		return res;
	}

	[Singleton]
	private Continent _MapContinent;
	[Singleton]
	public Continent MapContinent
	{
		get
		{
			if (_MapContinent == null)
			{
				lock (this)
				{
					if (_MapContinent == null)
						_MapContinent = Continent.CreateWorldMap();
				}
			}
			return _MapContinent;
		}
	}

	[Singleton]
	private Continent _TutorialContinent;
	[Singleton]
	public Continent TutorialContinent
	{
		get
		{
			if (_TutorialContinent == null)
			{
				lock (this)
				{
					if (_TutorialContinent == null)
						_TutorialContinent = Continent.CreateTutorialContinent();
				}
			}
			return _TutorialContinent;
		}
	}

	/// <summary>
	/// System continents are dropped and the generated world-map and tutorial continents are
	/// appended; clearing map and refMap makes both lookups rebuild from the new list, and _Default
	/// is recomputed on that rebuild.
	/// </summary>
	private void ProcessContinents()
	{
		List<Continent> list = new List<Continent>();
		for (int i = 0; i < Continents.Length; ++i)
		{
			if (!Continents[i].IsSystem)
			{
				list.Add(Continents[i]);
			}
		}
		list.Add(MapContinent);
		list.Add(TutorialContinent);
		_Continents = list.ToArray();
		lock (this)
		{
			map = null;
			refMap = null;
		}
	}

	[Singleton]
	private Rectangle worldBoundary;

	[Singleton]
	public Rectangle WorldBoundary
	{
		get
		{
			if (worldBoundary == null)
			{
				lock(this)
				{
					if (worldBoundary == null)
					{
						// Starts from the first continent's box and grows it to cover the mapCell
						// tile and every kingdom: a mapCell X of 2 with mapWidth 100 widens the x
						// range to include 200 to 300.
						long xMin = Continents[0].BoundingBox.xMin;
						long yMin = Continents[0].BoundingBox.yMin;
						long xMax = Continents[0].BoundingBox.xMax;
						long yMax = Continents[0].BoundingBox.yMax;

						if (mapCell != null)
						{
							xMin = Math.Min(xMin, (long)(mapCell.X * mapWidth));
							yMin = Math.Min(yMin, (long)(mapCell.Y * mapHeight));
							xMax = Math.Max(xMax, (long)(mapCell.X * mapWidth) + mapWidth);
							yMax = Math.Max(yMax, (long)(mapCell.Y * mapHeight) + mapHeight);
						}

						for (int i = 0; i < Continents.Length; ++i)
						{
							if (Continents[i].IsKingdom)
							{
								Rectangle boundingBox = Continents[i].BoundingBox;
								xMin = Math.Min(xMin, boundingBox.xMin);
								yMin = Math.Min(yMin, boundingBox.yMin);
								xMax = Math.Max(xMax, boundingBox.xMax);
								yMax = Math.Max(yMax, boundingBox.yMax);
							}
						}

						worldBoundary = new Rectangle(xMin, yMin, xMax - xMin, yMax - yMin);
					}
				}
			}
			return worldBoundary;
		}
	}

	[Singleton]
	private Rectangle _WorldMapBoundary;

	[Singleton]
	public Rectangle WorldMapBoundary
	{
		get
		{
			if (_WorldMapBoundary == null)
			{
				lock(this)
				{
					if (_WorldMapBoundary == null)
					{
						// Converts the world boundary to tile units by the map size, scales it by
						// the Dimension of MapObject.FindByIndex(16, 1), and shifts it to the
						// world-map continent's origin.
						_WorldMapBoundary = new Rectangle(WorldBoundary);
						_WorldMapBoundary.X /= mapWidth;
						_WorldMapBoundary.Y /= mapHeight;
						_WorldMapBoundary.Width /= mapWidth;
						_WorldMapBoundary.Height /= mapHeight;
						MapObject mapSize = MapObject.FindByIndex(16, 1);
						_WorldMapBoundary.Scale(mapSize.Dimension, mapSize.Dimension);
						_WorldMapBoundary.X += MapContinent.BoundingBox.X;
						_WorldMapBoundary.Y += MapContinent.BoundingBox.Y;
					}
				}
			}
			return _WorldMapBoundary;
		}
	}

	[Singleton]
	private Rectangle _TutorialMapBoundary;

	[Singleton]
	public Rectangle TutorialMapBoundary
	{
		get
		{
			if (_TutorialMapBoundary == null)
			{
				lock(this)
				{
					if (_TutorialMapBoundary == null)
					{
						// Copies the tutorial continent's box into a separate Rectangle field by
						// field.
						_TutorialMapBoundary = new Rectangle();
						_TutorialMapBoundary.X = TutorialContinent.BoundingBox.X;
						_TutorialMapBoundary.Y = TutorialContinent.BoundingBox.Y;
						_TutorialMapBoundary.Width = TutorialContinent.BoundingBox.Width;
						_TutorialMapBoundary.Height = TutorialContinent.BoundingBox.Height;
					}
				}
			}
			return _TutorialMapBoundary;
		}
	}

	/// <summary>
	/// Returns the first continent whose KingdomId equals the faction, or null.
	/// </summary>
	public Continent GetContinentByFactionId(int Faction)
	{
		Continent res = null;
		for (int i = 0; i < Continents.Length; ++i)
		{
			if (Continents[i].KingdomId == Faction)
			{
				res = Continents[i];
				break;
			}
		}
		return res;
	}

	[Singleton]
	private Dictionary<string, Continent> refMap;
	public Continent GetContinentAt(int x, int y)
	{
		if (refMap == null)
		{
			lock(this)
			{
				if (refMap == null)
				{
					var continentsAt = new Dictionary<string, Continent>();
					for (int i = 0; i < Continents.Length; ++i)
					{
						// Keys are grid positions written as "GridX,GridY"; two continents on the
						// same grid cell make Add throw.
						continentsAt.Add(string.Format("{0},{1}", Continents[i].GridX, Continents[i].GridY), Continents[i]);
					}
					// Publishes the fully built dictionary with Volatile.Write, so a reader
					// outside the lock does not see a partly filled one.
					System.Threading.Volatile.Write(ref refMap, continentsAt);
				}
			}
		}

		Continent res = null;
		// A point maps to its grid cell by integer division: x 250 and y 130 with map sizes of 100
		// look up "2,1". Negative coordinates return null, and a continent whose box does not
		// contain the point is discarded.
		if (x >= 0 && y >= 0 && refMap.TryGetValue(string.Format("{0},{1}", x / mapWidth, y / mapHeight), out res))
		{
			if (!res.BoundingBox.Contains(x, y))
			{
				res = null;
			}
		}
		return res;
	}
}
