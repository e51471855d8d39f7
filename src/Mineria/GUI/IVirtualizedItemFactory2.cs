using UnityEngine;

namespace Mineria.GUI {

    /// <summary>
    /// Factory model for IVirtualizedListItem2, so VirtualizedListGrids
    /// can make the right kind of item.
    /// </summary>
    public interface IVirtualizedItemFactory2 {
        /// <summary>
        /// Like IVirtualizedItemFactory, but makes items that report their own size.
        /// </summary>
        IVirtualizedListItem2 Create(GameObject parent);
    }
}
