/*
 * Raises CollectionChanged with CollectionChangedEventArgs when a collection's contents change.
 */
using System;

namespace Mineria.Data {
    public interface INotifyCollectionChanged {
        event EventHandler<CollectionChangedEventArgs> CollectionChanged;
    }
}  // namespace Mineria.Data
