/// <summary>
/// Holds IntIterator, which yields one int, current, limit times, with one object acting both as
/// the sequence and as its enumerator.
/// </summary>
internal static class IteratorContainer {
    internal sealed class IntIterator : IteratorBase<int>, IRecordFactory, IEnumerableSource<int>, IRefreshable, IRecord {
        private int state;

        private int step;

        private int initialThreadId;

        private int limit;

        public int current;

        [System.Diagnostics.DebuggerHiddenAttribute]
        public IntIterator(int state) {
            // The state passed in decides whether GetEnumerator can hand out this object; the
            // creating thread is recorded for the same check.
            this.state = state;
            initialThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// The sequence's own first use takes this object (state -2 on its creating thread);
        /// any other use gets a copy.
        /// </summary>
        public IEnumerableSource<int> GetEnumerator() {
            IntIterator iterator = this;
            if (state != -2 || initialThreadId != System.Threading.Thread.CurrentThread.ManagedThreadId) {
                // A copy takes current and limit but keeps its own state and step count.
                iterator = new IntIterator(0);
                iterator.current = current;
                iterator.limit = limit;
            }
            iterator.state = 0;
            return iterator;
        }

        IRecord IRecordFactory.GetRecord() {
            return (IRecord)GetEnumerator();
        }

        /// <summary>
        /// Gives current, limit times.
        /// </summary>
        public bool IsReady() {
            // State 0 starts a run at step 0. With limit 3, the calls return true three times,
            // then false, and state -1 ends the run for good.
            if (state == 0) {
                state = 1;
                step = 0;
            }
            if (state != 1 || step >= limit) {
                state = -1;
                return false;
            }
            step++;
            return true;
        }

        public int GetCurrent() {
            return current;
        }

        public object GetValue() {
            return current;
        }

        public void Reset() {
            // Restarting needs a new enumerator from GetEnumerator.
            throw new System.NotSupportedException();
        }

        public void Dispose() {
        }

        public void Refresh() {
        }
    }
}
