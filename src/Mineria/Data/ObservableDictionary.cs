using System;
using System.Collections.Generic;

namespace Mineria.Data
{
	/// <summary>
	/// A dictionary that raises CollectionChanged with a List of the values added (Add), removed
	/// (Remove) or replaced (Replace). With assignItem, a value set under a key that already holds
	/// an IAssignable is assigned into that stored object, which stays in place; no event is raised
	/// for it. The first flag is not used.
	/// </summary>
	public class ObservableDictionary<TKey, TValue> : INotifyCollectionChanged
	{
		public ObservableDictionary(bool notifyChanges, bool assignItem)
		{
			_assignItem = assignItem;
		}

		public event EventHandler<CollectionChangedEventArgs> CollectionChanged;

		public int Count
		{
			get { return _items.Count; }
		}

		public ICollection<TValue> Values
		{
			get { return _items.Values; }
		}

		public TValue this[TKey key]
		{
			set { AddRange(new Dictionary<TKey, TValue> { { key, value } }); }
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return _items.TryGetValue(key, out value);
		}

		/// <summary>
		/// Sets each entry as the indexer does, with one event for the added values and one for the
		/// replaced ones.
		/// </summary>
		public void AddRange(Dictionary<TKey, TValue> items)
		{
			List<TValue> added = new List<TValue>();
			List<TValue> replaced = new List<TValue>();
			List<TValue> replacements = new List<TValue>();
			foreach (KeyValuePair<TKey, TValue> pair in items)
			{
				TValue old;
				if (!_items.TryGetValue(pair.Key, out old))
				{
					_items[pair.Key] = pair.Value;
					added.Add(pair.Value);
				}
				else if (_assignItem && old is IAssignable)
				{
					((IAssignable)old).Assign(pair.Value);
				}
				else
				{
					_items[pair.Key] = pair.Value;
					replaced.Add(old);
					replacements.Add(pair.Value);
				}
			}
			_Raise(NotifyCollectionChangedAction.Add, added, null);
			_Raise(NotifyCollectionChangedAction.Replace, replacements, replaced);
		}

		/// <summary>
		/// Makes the content equal to items: keys missing from items are removed first, then the
		/// entries are set as by AddRange.
		/// </summary>
		public void Assign(Dictionary<TKey, TValue> items)
		{
			List<TKey> gone = new List<TKey>();
			foreach (TKey key in _items.Keys)
			{
				if (!items.ContainsKey(key))
				{
					gone.Add(key);
				}
			}
			RemoveRange(gone);
			AddRange(items);
		}

		public void Remove(TKey key)
		{
			RemoveRange(new List<TKey> { key });
		}

		public void RemoveRange(List<TKey> keys)
		{
			List<TValue> removed = new List<TValue>();
			foreach (TKey key in keys)
			{
				TValue old;
				if (_items.TryGetValue(key, out old))
				{
					_items.Remove(key);
					removed.Add(old);
				}
			}
			_Raise(NotifyCollectionChangedAction.Remove, null, removed);
		}

		public void Clear()
		{
			RemoveRange(new List<TKey>(_items.Keys));
		}

		private void _Raise(NotifyCollectionChangedAction action, List<TValue> newItems, List<TValue> oldItems)
		{
			EventHandler<CollectionChangedEventArgs> handler = CollectionChanged;
			if (handler != null && (newItems ?? oldItems).Count > 0)
			{
				handler(this, new CollectionChangedEventArgs { Action = action, NewItems = newItems, OldItems = oldItems });
			}
		}

		private Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();
		private bool _assignItem;
	}
}
