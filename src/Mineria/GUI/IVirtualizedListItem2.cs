using UnityEngine;

namespace Mineria.GUI {

    /// <summary>
    /// Item for display in a cross-platform VirtualizedListGrid2.
    /// </summary>
    public interface IVirtualizedListItem2 {
        UIWidget Item { get; }
        object Data { get; set; }
        int Index { get; set; }
        int Total { get; set; }
        /// <summary>
        /// Width and Height let items differ in size; MeasureSize sets them.
        /// </summary>
        int Width { get; set; }
        int Height { get; set; }

        /// <summary>
        /// Measures for the given data before it is assigned, so layout can be planned.
        /// </summary>
        void MeasureSize(object data);
    }
}
