internal static class IteratorContainer {
    internal sealed class IntIterator : IteratorBase<int>, IRecordFactory, IEnumerableSource<int>, IRefreshable, IRecord {
        private int state;

        private int step;

        private int initialThreadId;

        private int limit;

        public int current;

        [System.Diagnostics.DebuggerHiddenAttribute]
        public IntIterator(int state) {
            this.state = state;
            // The constructor records the creating thread's id alongside the state it was given.
            initialThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }
    }
}
