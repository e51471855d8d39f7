using UnityEngine;

namespace Mineria.GUI {
    /// <summary>
    /// Item for display in a cross-platform VirtualizedBadgeGrid.
    /// </summary>
    public interface IVirtualizedBadge {
        /// <summary>
        /// Reusable badge widget; Data is swapped as the grid scrolls.
        /// </summary>
        UIWidget Item { get; }
        object Data { get; set; }
    }
}
