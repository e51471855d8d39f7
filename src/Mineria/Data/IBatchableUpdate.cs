namespace Mineria.Data {
    /// <summary>
    /// Indicates an interface which can have a batch of updates and then be
    /// 'finalized' when the batch of updates is complete.
    /// </summary>
    public interface IBatchableUpdate {
        /// <summary>
        /// Each BeginUpdate should be matched by an EndUpdate that finalizes the batch.
        /// </summary>
        void BeginUpdate();
        void EndUpdate();
    }
}  // namespace Mineria.Data
