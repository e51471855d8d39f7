using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mineria.Data
{
	/// <summary>
	/// A list that raises CollectionChanged after each change (Add, Remove, Replace for a set
	/// through the indexer, Move for a sort), with a List of the items concerned. With
	/// notifyChanges, each change also raises PropertyChanged with the list's name; with
	/// observeItems, the PropertyChanged of every item in the list is passed on as the list's own.
	/// </summary>
	public class ObservableList<T> : IList<T>, IList, INotifyCollectionChanged, INotifyPropertyChanged
	{
		public ObservableList()
			: this(null, true, true)
		{
		}

		public ObservableList(string name, bool notifyChanges, bool observeItems)
		{
			_name = name;
			_notifyChanges = notifyChanges;
			_observeItems = observeItems;
		}

		public event EventHandler<CollectionChangedEventArgs> CollectionChanged;

		public event PropertyChangedEventHandler PropertyChanged;

		public int Count
		{
			get { return _items.Count; }
		}

		public T this[int index]
		{
			get { return _items[index]; }
			set
			{
				T old = _items[index];
				_Unobserve(old);
				_items[index] = value;
				_Observe(value);
				_Raise(NotifyCollectionChangedAction.Replace, new List<T> { value }, new List<T> { old });
			}
		}

		public void Add(T item)
		{
			Insert(_items.Count, item);
		}

		public void Insert(int index, T item)
		{
			_items.Insert(index, item);
			_Observe(item);
			_Raise(NotifyCollectionChangedAction.Add, new List<T> { item }, null);
		}

		public void AddRange(IEnumerable<T> items)
		{
			List<T> added = new List<T>(items);
			if (added.Count > 0)
			{
				_items.AddRange(added);
				added.ForEach(_Observe);
				_Raise(NotifyCollectionChangedAction.Add, added, null);
			}
		}

		public bool Remove(T item)
		{
			int index = _items.IndexOf(item);
			if (index >= 0)
			{
				RemoveAt(index);
			}
			return index >= 0;
		}

		public void RemoveAt(int index)
		{
			T item = _items[index];
			_items.RemoveAt(index);
			_Unobserve(item);
			_Raise(NotifyCollectionChangedAction.Remove, null, new List<T> { item });
		}

		/// <summary>
		/// Removes the first occurrence of each given item; items not in the list are skipped.
		/// </summary>
		public void RemoveRange(IEnumerable<T> items)
		{
			List<T> removed = new List<T>();
			foreach (T item in items)
			{
				if (_items.Remove(item))
				{
					_Unobserve(item);
					removed.Add(item);
				}
			}
			if (removed.Count > 0)
			{
				_Raise(NotifyCollectionChangedAction.Remove, null, removed);
			}
		}

		public void Clear()
		{
			List<T> removed = new List<T>(_items);
			_items.Clear();
			if (removed.Count > 0)
			{
				removed.ForEach(_Unobserve);
				_Raise(NotifyCollectionChangedAction.Remove, null, removed);
			}
		}

		public void Sort()
		{
			_items.Sort();
			_Raise(NotifyCollectionChangedAction.Move, null, null);
		}

		public void Sort(Comparison<T> comparison)
		{
			_items.Sort(comparison);
			_Raise(NotifyCollectionChangedAction.Move, null, null);
		}

		public int IndexOf(T item)
		{
			return _items.IndexOf(item);
		}

		public bool Contains(T item)
		{
			return _items.Contains(item);
		}

		public T[] ToArray()
		{
			return _items.ToArray();
		}

		public void CopyTo(T[] array, int index)
		{
			_items.CopyTo(array, index);
		}

		public List<T>.Enumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		bool ICollection<T>.IsReadOnly
		{
			get { return false; }
		}

		bool IList.IsReadOnly
		{
			get { return false; }
		}

		bool IList.IsFixedSize
		{
			get { return false; }
		}

		object IList.this[int index]
		{
			get { return _items[index]; }
			set { this[index] = (T)value; }
		}

		int IList.Add(object value)
		{
			Add((T)value);
			return _items.Count - 1;
		}

		bool IList.Contains(object value)
		{
			return value is T && _items.Contains((T)value);
		}

		int IList.IndexOf(object value)
		{
			return value is T ? _items.IndexOf((T)value) : -1;
		}

		void IList.Insert(int index, object value)
		{
			Insert(index, (T)value);
		}

		void IList.Remove(object value)
		{
			if (value is T)
			{
				Remove((T)value);
			}
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)_items).CopyTo(array, index);
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			get { return this; }
		}

		private void _Observe(T item)
		{
			INotifyPropertyChanged observable = item as INotifyPropertyChanged;
			if (_observeItems && observable != null)
			{
				observable.PropertyChanged += _OnItemPropertyChanged;
			}
		}

		private void _Unobserve(T item)
		{
			INotifyPropertyChanged observable = item as INotifyPropertyChanged;
			if (_observeItems && observable != null)
			{
				observable.PropertyChanged -= _OnItemPropertyChanged;
			}
		}

		private void _OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		private void _Raise(NotifyCollectionChangedAction action, IList newItems, IList oldItems)
		{
			EventHandler<CollectionChangedEventArgs> handler = CollectionChanged;
			if (handler != null)
			{
				handler(this, new CollectionChangedEventArgs { Action = action, NewItems = newItems, OldItems = oldItems });
			}
			PropertyChangedEventHandler propertyHandler = PropertyChanged;
			if (_notifyChanges && propertyHandler != null)
			{
				propertyHandler(this, new PropertyChangedEventArgs(_name));
			}
		}

		private List<T> _items = new List<T>();
		private string _name;
		private bool _notifyChanges;
		private bool _observeItems;
	}
}
