using System.Collections.Generic;
using UnityEngine;
using Mineria.Data;
using Mineria.Utils;

namespace SH.View
{
  /// <summary>
  /// An explosion effect played at a point: the config's prefab, shown for its ExplodePause
  /// milliseconds (or until a DirectionalExplosionView reports to it), then returned to its pool,
  /// or destroyed when it did not come from one.
  /// </summary>
  public class ExplosionView : MonoBehaviour
  {
    /// <summary>
    /// Explosions still playing. The battle scenes clear it when they start, so a late notice from
    /// an explosion of the last battle recycles nothing.
    /// </summary>
    private static readonly HashSet<ExplosionView> s_explosionMap = new HashSet<ExplosionView>();

    private GameObjectPool _pool;
    private string _prefab;

    public static void ClearExplosionMap()
    {
      s_explosionMap.Clear();
    }

    /// <summary>
    /// The explosion where a shot lands uses the shot's own config.
    /// </summary>
    public static void NotifyExplosion(Vector3 position, IPendingAttack ammo, GameObjectPool pool, Transform parent)
    {
      NotifyExplosion(position, ammo.Info, pool, parent);
    }

    /// <summary>
    /// A missing config (Formation.GetItem past its end) shows nothing.
    /// </summary>
    public static void NotifyExplosion(Vector3 position, ServerConfigRecord effect, GameObjectPool pool, Transform parent)
    {
      if (effect != null)
      {
        _Play(pool.Get(effect.AmmoPrefab, parent), pool, position, effect);
      }
    }

    /// <summary>
    /// Like NotifyExplosion, but with an object of its own that is destroyed afterwards.
    /// </summary>
    public static void SingleShot(Vector3 position, ServerConfigRecord effect, Transform parent)
    {
      if (effect != null)
      {
        _Play(ResourceHelper.AddResourceChild(effect.AmmoPrefab, parent.gameObject), null, position, effect);
      }
    }

    private static void _Play(GameObject go, GameObjectPool pool, Vector3 position, ServerConfigRecord effect)
    {
      var view = go.GetComponent<ExplosionView>();
      if (view == null) view = go.AddComponent<ExplosionView>();
      view._pool = pool;
      view._prefab = effect.AmmoPrefab;
      s_explosionMap.Add(view);

      go.transform.localPosition = position;
      go.SetActive(true);
      go.EnableParticleEffect();
      UpdateManager.BeginInvoke(view.OnExplosionDone, effect.ExplodePause / 1000f);
    }

    /// <summary>
    /// Only the first notice of a playing explosion ends it.
    /// </summary>
    public void OnExplosionDone()
    {
      if (s_explosionMap.Remove(this) && this)
      {
        var go = gameObject;
        go.DisableParticleEffect();
        if (_pool != null)
        {
          go.SetActive(false);
          _pool.Recycle(_prefab, go);
        }
        else
        {
          ResourceHelper.DestroyAndClear(ref go);
        }
      }
    }
  }
}
