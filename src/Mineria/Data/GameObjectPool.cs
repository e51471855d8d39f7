/*
 * Keeps one SingleGameObjectPool per prefab name, created on the first Get or Recycle for that
 * name. Every pool is sized by the constructor's poolSize, and disposing clears them all.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mineria.Data
{
	/// <summary>
    /// 按预制体名称分组的 GameObject 对象池
    /// </summary>
    public class GameObjectPool : DisposableObject
    {
        public GameObjectPool(int poolSize)
        {
            _poolSize = poolSize;
            _mapPool = new Dictionary<string, SingleGameObjectPool>();
        }

        public GameObject Get(string prefab, Transform parent)
        {
            return _GetPool(prefab).Get(parent);
        }

        public void Recycle(string prefab, GameObject obj)
        {
            _GetPool(prefab).Recycle(obj);
        }

        /// <summary>
        /// Disposes every per-prefab pool and empties the map; later Get or Recycle calls create
        /// fresh pools for the names they use.
        /// </summary>
        public void ClearPool()
        {
            if (_mapPool != null)
            {
                foreach (var pool in _mapPool.Values)
                {
                    pool.Dispose();
                }
                _mapPool.Clear();
            }
        }

        protected override void _DisposeInternal()
        {
            ClearPool();
        }

        /// <summary>
        /// Lazy lookup shared by Get and Recycle, so recycling under an unseen name creates a new
        /// pool for it.
        /// </summary>
        private SingleGameObjectPool _GetPool(string prefab)
        {
            SingleGameObjectPool pool;
            if (!_mapPool.TryGetValue(prefab, out pool))
            {
                pool = new SingleGameObjectPool(prefab, _poolSize);
                _mapPool.Add(prefab, pool);
            }
            return pool;
        }

        private Dictionary<string, SingleGameObjectPool> _mapPool;
        private int _poolSize;
    }
}
