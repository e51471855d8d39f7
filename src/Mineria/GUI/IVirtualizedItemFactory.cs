using UnityEngine;

namespace Mineria.GUI {

    /// <summary>
    /// Factory model for IVirtualizedListItem, so VirtualizedListGrids
    /// can make the right kind of item.
    /// </summary>
    public interface IVirtualizedItemFactory {
        /// <summary>
        /// Creates a list item under parent for the grid to recycle.
        /// </summary>
        IVirtualizedListItem Create(GameObject parent);
    }
}
