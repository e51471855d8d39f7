using System;

namespace Mineria.Data {
    /// <summary>
    /// Item which can be stored in a TimestampBasedCache.
    /// </summary>
    public interface ITimestampBasedCacheItem {
        /// <summary>
        /// Identifies the cache entry; Timestamp then orders or expires entries with that ID.
        /// </summary>
        string ItemID {
            get;
        }
        DateTime Timestamp {
            get;
        }
    }  // interface ITimestampBasedCacheItem
}  // namespace Mineria.Data
