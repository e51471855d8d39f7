/*
 * Holds a value guarded by an integer version and can save it to cache or persistent storage
 * through AppEnvironment on each accepted write. A writer takes a number from GetNewVersion and
 * later passes it to SetValue. The write succeeds only if no newer number was handed out
 * meanwhile. The static factories load the initial value from storage and bind the file name and
 * mode.
 */
namespace Mineria.Data
{
    /// <summary>
    /// 带版本控制和存储后端的对象
    /// </summary>
    public class ObjectWithVersion<T> : DisposableObject where T : new()
    {
        public ObjectWithVersion()
        {
            _value = default(T);
            _backingMode = OBJECT_BACKING_MODE.OBJECT_BACKING_NONE;
        }

        public ObjectWithVersion(T value, string fileName, OBJECT_BACKING_MODE backingMode)
        {
            _value = value;
            _fileName = fileName;
            _backingMode = backingMode;
        }

        public T Value
        {
            get
            {
                return _value;
            }
        }

        /// <summary>
        /// Increments under a lock, so concurrent callers each receive a distinct number.
        /// </summary>
        public int GetNewVersion()
        {
            lock (this)
            {
                return ++_version;
            }
        }

        public bool SetValue(T value, int versino)
        {
            bool succeed = false;
            // Example: at version 3, writer A gets 4 and writer B gets 5; A's SetValue with 4 then
            // fails and B's with 5 succeeds. A fresh object starts at 0, so SetValue with 0
            // succeeds until the first GetNewVersion call.
            if (_version == versino)
            {
                _value = value;
                succeed = true;
                // Saving happens only after an accepted write. The parameterless constructor sets
                // no file name and uses mode NONE, so it never saves.
                switch (_backingMode)
                {
                    case OBJECT_BACKING_MODE.OBJECT_BACKING_CACHE:
                        {
                            AppEnvironment.SaveTemporary<T>(_value, _fileName);
                        }
                        break;
                    case OBJECT_BACKING_MODE.OBJECT_BACKING_PERSISTENT:
                        {
                            AppEnvironment.SavePersistent<T>(_value, _fileName);
                        }
                        break;
                    default:
                        break;
                }
            }
            return succeed;
        }

        protected override void _DisposeInternal()
        {
            _value = default(T);
        }

        public static ObjectWithVersion<T> FromPersistentStorage(string fileName)
        {
            T value = AppEnvironment.LoadPersistent<T>(fileName);
            return new ObjectWithVersion<T>(value, fileName, OBJECT_BACKING_MODE.OBJECT_BACKING_PERSISTENT);
        }

        public static ObjectWithVersion<T> FromCacheStorage(string fileName)
        {
            T value = AppEnvironment.LoadTemporary<T>(fileName);
            return new ObjectWithVersion<T>(value, fileName, OBJECT_BACKING_MODE.OBJECT_BACKING_CACHE);
        }

        public enum OBJECT_BACKING_MODE
        {
            OBJECT_BACKING_NONE,
            OBJECT_BACKING_PERSISTENT,
            OBJECT_BACKING_CACHE,
        }

        private OBJECT_BACKING_MODE _backingMode;

        private T _value;
        private string _fileName;
        private int _version;
    }
}
