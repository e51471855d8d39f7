/*
 * Holds a named grid of map objects that is persisted through AppEnvironment and answers lookups
 * by terrain type. The first GetTerrain call builds an index from terrain type to object, using
 * the entries flagged IsTerrain. Current loads the shared table from storage on first read.
 * Assigning a non-null table replaces it and saves it.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class TerrainLookup
{
    [StringKey("A")]
    public string Name;
    [StringKey("B")]
    public MapObject[][] Terrains;
    [Singleton]
    private Dictionary<byte, MapObject> terrainsByType;
    [Singleton]
    private static TerrainLookup current;

    public TerrainLookup()
    {
    }

    public MapObject GetTerrain(byte terrainType)
    {
        if (this.terrainsByType == null)
        {
            lock (this)
            {
                // Rechecked inside the lock so only one thread builds the index.
                if (this.terrainsByType == null)
                {
                    var terrainsByType = new Dictionary<byte, MapObject>();
                    for (int i = 0; i < this.Terrains.Length; i++)
                    {
                        for (int j = 0; j < this.Terrains[i].Length; j++)
                        {
                            if (this.Terrains[i][j].IsTerrain)
                            {
                                // Two terrain entries with the same TerrainType make Add throw.
                                terrainsByType.Add(this.Terrains[i][j].TerrainType, this.Terrains[i][j]);
                            }
                        }
                    }
                    // Published only once it is filled, so a reader outside the lock never sees a
                    // partial dictionary.
                    System.Threading.Volatile.Write(ref this.terrainsByType, terrainsByType);
                }
            }
        }
        // A type with no entry throws KeyNotFoundException.
        return this.terrainsByType[terrainType];
    }

    [Singleton]
    public static TerrainLookup Current
    {
        get
        {
            if (TerrainLookup.current == null)
            {
                TerrainLookup.current = AppEnvironment.LoadPersistent<TerrainLookup>(StringTable.igx(-474681997));
            }
            return TerrainLookup.current;
        }
        set
        {
            // A null value is ignored and the current table is kept.
            if (value != null)
            {
                TerrainLookup.current = value;
                AppEnvironment.SavePersistent<TerrainLookup>(TerrainLookup.current, StringTable.igx(-474681997));
            }
        }
    }
}
