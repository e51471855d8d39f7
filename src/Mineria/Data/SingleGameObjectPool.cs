/*
 * Pools GameObject instances loaded from one resource path through ResourceHelper.LoadInstance and
 * kept across scene loads. The overridden hooks define the pool's lifecycle. Reinitializing
 * optionally reparents the object and activates it. Resetting deactivates it and restores the
 * local transform recorded when an instance was created, and releasing destroys it immediately.
 * The recorded transform values are overwritten each time a new instance is created.
 */
using UnityEngine;

namespace Mineria.Data
{
    // Can pool any object without parameter constructor, which means we cannot construct object
    public class SingleGameObjectPool : ObjectPool<GameObject>
    {
        public SingleGameObjectPool(string prefabPath, int poolSize)
            : base(poolSize)
        {
            _prefabPath = prefabPath;
        }

        protected override GameObject _CreateInstance()
        {
            GameObject obj = ResourceHelper.LoadInstance(_prefabPath);
            GameObject.DontDestroyOnLoad(obj);
            _initialOffset = obj.transform.localPosition;
            _initialScale = obj.transform.localScale;
            _initialRotate = obj.transform.localRotation;

            return obj;
        }

        protected override void _ReinitializeInstance(GameObject obj, params object[] rgParam)
        {
            if (rgParam != null && rgParam.Length > 0)
            {
                // The first parameter must be a Transform or the cast throws. Passing false keeps
                // the local position, scale and rotation, so the values restored at reset apply
                // relative to the new parent.
                obj.transform.SetParent((Transform)rgParam[0], false);
            }

            obj.SetActive(true);
        }

        protected override void _ResetInstance(GameObject obj)
        {
            obj.SetActive(false);
            obj.transform.localPosition = _initialOffset;
            obj.transform.localScale = _initialScale;
            obj.transform.localRotation = _initialRotate;
        }

        protected override void _ReleaseInstance(GameObject obj)
        {
            Object.DestroyImmediate(obj);
        }

        private string _prefabPath;
        private Vector3 _initialOffset;
        private Vector3 _initialScale;
        private Quaternion _initialRotate;
    }
}
