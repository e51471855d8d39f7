using Mineria.Utils;
using UnityEngine;

namespace Mineria.Data
{
    /// <summary>
    /// This is implementation of recyclable game object which is wrapper for any GameObject instance.
    /// </summary>
    public class RecyclableGameObject : MonoBehaviour
    {
        /// <summary>
        /// Create recyclable game object instance. It mainly add RecyclableGameObject component if it doesn't exists, and register current GameObject with related pool.
        /// </summary>
        /// <param name="pool">Game object pool.</param>
        /// <param name="prefab">Prefab name.</param>
        /// <param name="parent">Parent object.</param>
        /// <returns>Result recyclable object.</returns>
        public static GameObject Create(GameObjectPool pool, string prefab, Transform parent)
        {
            GameObject obj = pool.Get(prefab, parent);
            var comp = obj.GetComponent<RecyclableGameObject>();
            if (comp == null)
            {
                comp = obj.AddComponent<RecyclableGameObject>();
            }

            comp._pool = pool;
            comp._prefab = prefab;
            comp._obj = obj;

            return obj;
        }

        /// <summary>
        /// Recycle current game object instance to its owner pool.
        /// </summary>
        public void Recycle()
        {
            // The return to the pool is deferred through UpdateManager, so the object stays active
            // until it runs. A second Recycle before then finds _obj null and does not recycle
            // twice.
            UpdateManager.BeginInvoke(() =>
            {
                if (_obj != null)
                {
                    _pool.Recycle(_prefab, _obj);
                }

                _obj = null;
                _pool = null;
            });
        }

        private string _prefab;
        private GameObject _obj;
        private GameObjectPool _pool;
    }
}
