/*
 * Keeps the newest version of each item keyed by ItemID, using item timestamps to reject stale
 * adds and removals. Removing an item leaves a tombstone holding the removal's timestamp, so a
 * later update carrying an older timestamp stays rejected. Tombstones are pruned at most once
 * every five minutes of server time, each time a mutating call runs. Change notifications come
 * straight from the inner ObservableDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mineria.Utils;

namespace Mineria.Data
{
    //
    /// For cache, not change itself directly, so don't put it at client level
    //
    public class TimestampBasedCache<T> : DisposableObject, INotifyCollectionChanged where T : ITimestampBasedCacheItem
    {
        public TimestampBasedCache(bool assignItem)
        {
            _mapItems = new ObservableDictionary<string, T>(true, assignItem);
            _mapTombstone = new Dictionary<string, DateTime>();
            _lastCleanup = ServerClock.GetServerNow();
        }

        public System.Collections.Generic.ICollection<T> Items
        {
            get { return _mapItems.Values; }
        }

        public event EventHandler<CollectionChangedEventArgs> CollectionChanged
        {
            add { _mapItems.CollectionChanged += value; }
            remove { _mapItems.CollectionChanged -= value; }
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, when the key is absent.
        /// </summary>
        public T this[string key]
        {
            get
            {
                T t;
                t = default(T);
                _mapItems.TryGetValue(key, out t);
                return t;
            }
        }

        protected override void _DisposeInternal()
        {
            ResourceHelper.DestroyAndClear(ref _mapItems);
            _mapTombstone.Clear();
        }

        public void Clear()
        {
            _mapItems.Clear();
            _mapTombstone.Clear();
            _lastCleanup = ServerClock.GetServerNow();
        }

        public void RemoveItem(T item)
        {
            T curItem;
            // Removes only when the incoming timestamp is strictly newer than the stored one; an
            // equal timestamp keeps the item. An absent ID records no tombstone.
            if (_mapItems.TryGetValue(item.ItemID, out curItem) && item.Timestamp > curItem.Timestamp)
            {
                _mapItems.Remove(item.ItemID);
                _mapTombstone[item.ItemID] = item.Timestamp;
            }

            _CleanupTombstone();
        }

        public void RemoveItems(ICollection<T> items)
        {
            List<string> lstItemID = new List<string>();
            foreach (T item in items)
            {
                T curItem;
                if (_mapItems.TryGetValue(item.ItemID, out curItem) && item.Timestamp > curItem.Timestamp)
                {
                    lstItemID.Add(item.ItemID);
                    _mapTombstone[item.ItemID] = item.Timestamp;
                }
            }

            // Removals are applied in one RemoveRange call after the loop rather than item by
            // item.
            _mapItems.RemoveRange(lstItemID);
            _CleanupTombstone();
        }

        public void UpdateItem(T item)
        {
            // Equal timestamps are not out of date, so an update with the same timestamp replaces
            // the stored item.
            if (!_IsItemOutOfDate(item))
            {
                _mapItems[item.ItemID] = item;
                _mapTombstone.Remove(item.ItemID);
            }

            _CleanupTombstone();
        }

        public void UpdateItems(ICollection<T> rgItem)
        {
            var addItems = new Dictionary<string, T>();

            foreach (var item in rgItem)
            {
                if (!_IsItemOutOfDate(item))
                {
                    // Dictionary.Add throws ArgumentException if rgItem holds two accepted items
                    // with the same ItemID.
                    addItems.Add(item.ItemID, item);
                    _mapTombstone.Remove(item.ItemID);
                }
            }

            _mapItems.AddRange(addItems);

            _CleanupTombstone();
        }

        public void Assign(ICollection<T> rgItem)
        {
            var addItems = new Dictionary<string, T>();

            foreach (var item in rgItem)
            {
                if (!_IsItemOutOfDate(item))
                {
                    addItems.Add(item.ItemID, item);
                    _mapTombstone.Remove(item.ItemID);
                }
            }

            _mapItems.Assign(addItems);

            _CleanupTombstone();
        }

        public T[] ToArray()
        {
            T[] rgItem = new T[_mapItems.Count];
            _mapItems.Values.CopyTo(rgItem, 0);
            return rgItem;
        }

        private bool _IsItemOutOfDate(T item)
        {
            bool outOfDate = false;

            T curItem;
            if (_mapItems.TryGetValue(item.ItemID, out curItem))
            {
                // An item is stale if it is older than the stored version, or, failing that, older
                // than the tombstone for its ID.
                outOfDate = item.Timestamp < curItem.Timestamp;
            }

            DateTime datetime;
            if (!outOfDate && _mapTombstone.TryGetValue(item.ItemID, out datetime))
            {
                outOfDate = item.Timestamp < datetime;
            }

            return outOfDate;
        }

        private void _CleanupTombstone()
        {
            // Drops tombstones older than the previous cleanup time. If the last cleanup was at T
            // and this call runs at T + 6 minutes, tombstones stamped before T go, and
            // _lastCleanup becomes T + 6 minutes.
            if (_lastCleanup.AddMinutes(5) < ServerClock.GetServerNow())
            {
                List<string> lstItemID = new List<string>();

                // IDs are collected first and removed afterward, because removing from a
                // Dictionary while enumerating its Keys throws.
                foreach (string itemID in _mapTombstone.Keys)
                {
                    if (_mapTombstone[itemID] < _lastCleanup)
                    {
                        lstItemID.Add(itemID);
                    }
                }

                for (int i = 0; i < lstItemID.Count; ++i)
                {
                    _mapTombstone.Remove(lstItemID[i]);
                }

                _lastCleanup = ServerClock.GetServerNow();
            }
        }

        private ObservableDictionary<string, T> _mapItems;
        private Dictionary<string, DateTime> _mapTombstone;
        private DateTime _lastCleanup;
    }
}
