namespace Mineria.Data {
    /// <summary>
    /// Indicates the object will self-store its index to function as part of
    /// a BinaryHeap.
    /// </summary>
    public interface IHeapIndex {
        /// <summary>
        /// Only the heap should set this, so the stored position stays accurate.
        /// </summary>
        int HeapIndex { get; set; }
    }
}  // namespace Mineria.Data
