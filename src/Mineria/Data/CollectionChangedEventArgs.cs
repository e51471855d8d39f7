using System;
using System.Collections;

namespace Mineria.Data
{
	/// <summary>
	/// NewItems holds what was added (or the new values of a Replace), OldItems what was removed
	/// (or the old values); the collections here fill them with a List of their item type.
	/// </summary>
	public class CollectionChangedEventArgs : EventArgs
	{
		public NotifyCollectionChangedAction Action { get; set; }

		public IList NewItems { get; set; }

		public IList OldItems { get; set; }
	}
}
