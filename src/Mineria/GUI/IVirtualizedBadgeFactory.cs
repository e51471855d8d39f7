using UnityEngine;

namespace Mineria.GUI {

    /// <summary>
    /// Factory model for IVirtualizedBadge, so
    /// VirtualizedListBadgeGrids can make the right kind of
    /// item.
    /// </summary>
    public interface IVirtualizedBadgeFactory {
        /// <summary>
        /// Creates a badge under parent so the grid gets the right badge kind.
        /// </summary>
        IVirtualizedBadge Create(GameObject parent);
    }
}
