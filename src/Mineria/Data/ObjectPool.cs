/*
 * Abstract fixed-capacity pool that keeps recycled instances in an array used as a stack;
 * subclasses supply creation, reinitialization, reset and release. Get pops a stored instance or
 * creates one. Recycle resets an instance and pushes it back, or releases it when the array is
 * full.
 */
using System;

namespace Mineria.Data
{
	public abstract class ObjectPool<T> : DisposableObject 
    {
        public ObjectPool(int poolSize)
        {
            _rgPool = new T[poolSize];
        }

        public T Get(params object[] rgParam)
        {
            T inst = default(T);
            lock (this)
            {
                // _freeObjects counts stored instances; popping from the top clears the slot so
                // the array keeps no stale reference.
                if (_rgPool != null && _freeObjects > 0)
                {
                    inst = _rgPool[--_freeObjects];
                    _rgPool[_freeObjects] = default(T);
                }
            }

            // A default value means nothing was popped, so a new instance is made.
            // Reinitialization then runs on reused and new instances alike with the caller's
            // parameters.
            if (object.Equals(inst, default(T)))
            {
                inst = _CreateInstance();
            }

            _ReinitializeInstance(inst, rgParam);
            return inst;
        }

        public void Recycle(T obj)
        {
            if (!object.Equals(obj, default(T)))
            {
                _ResetInstance(obj);

                lock (this)
                {
                    if (_rgPool != null && _freeObjects < _rgPool.Length)
                    {
                        _rgPool[_freeObjects++] = obj;
                        // Clearing the local marks that the pool took ownership; if it is still
                        // set, the array was full and the instance is released instead.
                        obj = default(T);
                    }
                }

                if (!object.Equals(obj, default(T)))
                {
                    _ReleaseInstance(obj);
                }
            }
        }

        public void ClearPool()
        {
            lock (this)
            {
                for (int i = 0; i < _freeObjects; ++i)
                {
                    _ReleaseInstance(_rgPool[i]);
                    _rgPool[i] = default(T);
                }
                _freeObjects = 0;
            }
        }

        protected override void _DisposeInternal()
        {
            ClearPool();
        }

        protected abstract T _CreateInstance();

        protected abstract void _ReinitializeInstance(T obj, params object[] rgParam);

        protected abstract void _ResetInstance(T obj);

        protected abstract void _ReleaseInstance(T obj);

        protected T[] _rgPool;
        protected int _freeObjects;
    }
}
