/// <summary>
/// Wraps a Queue&lt;T&gt; so that every enqueue and dequeue runs under one private lock. An empty
/// queue makes TryDequeue return false with default(T) rather than throw.
/// </summary>
public sealed class ThreadSafeQueue<T> {
    private System.Collections.Generic.Queue<T> queue;
    private object syncRoot = new object();

    public ThreadSafeQueue() {
        queue = new System.Collections.Generic.Queue<T>();
    }

    public ThreadSafeQueue(int capacity) {
        queue = new System.Collections.Generic.Queue<T>(capacity);
    }

    public ThreadSafeQueue(System.Collections.Generic.IEnumerable<T> items) {
        queue = new System.Collections.Generic.Queue<T>(items);
    }

    public void Enqueue(T item) {
        lock (syncRoot) {
            queue.Enqueue(item);
        }
    }

    public bool TryDequeue(out T item) {
        lock (syncRoot) {
            // The count is checked inside the same lock as Dequeue, so no other thread can empty
            // the queue in between.
            if (queue.Count <= 0) {
                item = default(T);
                return false;
            }
            item = queue.Dequeue();
        }
        return true;
    }
}
