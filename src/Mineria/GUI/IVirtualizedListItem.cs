using UnityEngine;

namespace Mineria.GUI {
    /// <summary>
    /// Item for display in a cross-platform VirtualizedListGrid.
    /// </summary>
    public interface IVirtualizedListItem {
        UIWidget Item { get; }
        object Data { get; set; }
        /// <summary>
        /// Index and Total give the item its position within the full list.
        /// </summary>
        int Index { get; set; }
        int Total { get; set; }
    }
}
