namespace Mineria.Data
{
	/// <summary>
	/// Keeps the last Capacity values pushed; a push into a full buffer drops the oldest. The
	/// indexer takes a storage position and wraps it, so this[FirstIndex + i] for i from 0 to
	/// Length - 1 runs from the oldest value (First) to the newest (Last).
	/// </summary>
	public class CircularBuffer<T>
	{
		public CircularBuffer(int capacity)
		{
			_items = new T[capacity];
		}

		public int Length
		{
			get { return _length; }
		}

		public int FirstIndex
		{
			get { return _first; }
		}

		public T First
		{
			get { return this[_first]; }
		}

		public T Last
		{
			get { return this[_first + _length - 1]; }
		}

		public T this[int index]
		{
			get { return _items[index % _items.Length]; }
		}

		public void Push(T value)
		{
			_items[(_first + _length) % _items.Length] = value;
			if (_length < _items.Length)
			{
				_length++;
			}
			else
			{
				_first = (_first + 1) % _items.Length;
			}
		}

		public void Clear()
		{
			_first = 0;
			_length = 0;
			System.Array.Clear(_items, 0, _items.Length);
		}

		private T[] _items;
		private int _first;
		private int _length;
	}
}
