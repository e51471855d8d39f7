using System.Collections.Generic;

/// <summary>
/// A dictionary that several threads may share; every call takes the lock.
/// </summary>
public class SyncDictionary<TKey, TValue>
{
	public TValue this[TKey key]
	{
		get
		{
			lock (_items)
			{
				return _items[key];
			}
		}
	}

	public bool TryGet(TKey key, out TValue value)
	{
		lock (_items)
		{
			return _items.TryGetValue(key, out value);
		}
	}

	/// <summary>
	/// Keeps the value already stored under key, if any.
	/// </summary>
	public void AddIfAbsent(TKey key, TValue value)
	{
		lock (_items)
		{
			_items.TryAdd(key, value);
		}
	}

	private Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();
}
