using System;
using System.Collections.Generic;

namespace Mineria.Data
{
	/// <summary>
	/// A min-heap: Root is the smallest item by CompareTo, and Delete takes it out. Items that are
	/// IHeapIndex get their position kept in HeapIndex (-1 once out of the heap), so Update finds
	/// them at once; others are searched for.
	/// </summary>
	public class BinaryHeap<T> where T : IComparable<T>
	{
		public int Count
		{
			get { return _items.Count; }
		}

		public T Root
		{
			get { return _items[0]; }
		}

		public void Insert(T item)
		{
			_items.Add(item);
			_SetIndex(_items.Count - 1);
			_SiftUp(_items.Count - 1);
		}

		public T Delete()
		{
			T root = _items[0];
			int last = _items.Count - 1;
			_items[0] = _items[last];
			_items.RemoveAt(last);
			if (last > 0)
			{
				_SetIndex(0);
				_SiftDown(0);
			}
			IHeapIndex indexed = root as IHeapIndex;
			if (indexed != null)
			{
				indexed.HeapIndex = -1;
			}
			return root;
		}

		/// <summary>
		/// Restores the order after the item's key changed; an item not in the heap is ignored.
		/// </summary>
		public void Update(T item)
		{
			IHeapIndex indexed = item as IHeapIndex;
			int index = indexed != null ? indexed.HeapIndex : _items.IndexOf(item);
			if (index >= 0 && index < _items.Count)
			{
				_SiftDown(_SiftUp(index));
			}
		}

		public List<T>.Enumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		private int _SiftUp(int index)
		{
			while (index > 0 && _items[index].CompareTo(_items[(index - 1) / 2]) < 0)
			{
				_Swap(index, (index - 1) / 2);
				index = (index - 1) / 2;
			}
			return index;
		}

		private void _SiftDown(int index)
		{
			while (true)
			{
				int smallest = index;
				int left = 2 * index + 1;
				if (left < _items.Count && _items[left].CompareTo(_items[smallest]) < 0)
				{
					smallest = left;
				}
				if (left + 1 < _items.Count && _items[left + 1].CompareTo(_items[smallest]) < 0)
				{
					smallest = left + 1;
				}
				if (smallest == index)
				{
					return;
				}
				_Swap(index, smallest);
				index = smallest;
			}
		}

		private void _Swap(int a, int b)
		{
			T item = _items[a];
			_items[a] = _items[b];
			_items[b] = item;
			_SetIndex(a);
			_SetIndex(b);
		}

		private void _SetIndex(int index)
		{
			IHeapIndex indexed = _items[index] as IHeapIndex;
			if (indexed != null)
			{
				indexed.HeapIndex = index;
			}
		}

		private List<T> _items = new List<T>();
	}
}
