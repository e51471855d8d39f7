/*
 * Plays an explosion effect and sound at most once per grid cell. Positions are formatted into
 * string keys, and a static dictionary records which keys have already exploded until
 * ClearActiveEffects empties it. Each effect comes from the AmmoEmitter pool and is parented at
 * the given local position.
 */
using System.Collections.Generic;

using UnityEngine;
using Mineria.Audio;
using Mineria.Data;
using Mineria.Utils;

using SH.View;

public sealed class EffectSpawner
{
    public static void SpawnEffect(Transform parent, Vector3 position, bool big)
    {
        var key = ScreenGeometry.FormatGridPosition(position);
        
        bool b = false;
        if (!Effects.TryGetValue(key, out b))
        {
            // A new key is recorded as not yet exploded.
            Effects.Add(key, b);
        }

        if (!b)
        {
            var ammo = AmmoEmitter.AmmoPool.Get(
                big ? "VX_MonsterExplode 0.1" : "VX_MonsterExplode 0.2",parent);
            ammo.transform.parent = parent;
            ammo.transform.localPosition = position;
            
            // Marks the cell so later calls for the same formatted position do nothing.
            Effects[key] = true;

            AudioManager.PlaySound("SND_Barbarian_Handle_Exploded");

            UpdateManager.BeginInvoke(() => { 
            }, 2.5f);
        }
    }
    
    public static void ClearActiveEffects()
    {
        Effects.Clear();
    }
    
    /// <summary>
    /// Shared by all callers; keys stay until ClearActiveEffects.
    /// </summary>
    private static Dictionary<string, bool> Effects = new Dictionary<string, bool>();
}
