using System;

/// <summary>
/// Pooled heap node.
/// </summary>
public sealed class PooledHeapNode : Mineria.Data.DisposableObject, IRankedItem, Mineria.Data.IHeapIndex, IComparable<IRankedItem>
{
  int m_X;
  int m_Y;
  int m_Weight;
  int m_Count;
  Duration m_Region;
  IRankedItem m_Parent;
  int m_HeapIndex;

  /// <summary>
  /// One pool is shared by all nodes, with capacity 300. Nodes taken from it must be returned
  /// through it.
  /// </summary>
  static PooledHeapNodePool m_Pool = new PooledHeapNodePool(300);

  /// <summary>
  /// Gets the x.
  /// </summary>
  public int GetX() { return this.m_X; }

  /// <summary>
  /// Gets the y.
  /// </summary>
  public int GetPriority() { return this.m_Y; }

  /// <summary>
  /// Gets the total score.
  /// </summary>
  public int GetRank() { return this.GetWeight() + this.GetCount(); }

  public int GetWeight() { return this.m_Weight; }

  /// <summary>
  /// This overwrites the weight rather than adding to it.
  /// </summary>
  public void AddAmount(int value) { this.m_Weight = value; }

  public int GetCount() { return this.m_Count; }

  /// <summary>
  /// This sets the count field read by GetCount, not the value returned by GetPriority.
  /// </summary>
  public void SetPriority(int value) { this.m_Count = value; }

  /// <summary>
  /// Gets the region.
  /// </summary>
  public Duration GetRegion() { return this.m_Region; }

  public void Combine(Duration value) { this.m_Region = value; }

  /// <summary>
  /// Gets the parent.
  /// </summary>
  public IRankedItem GetParent() { return this.m_Parent; }

  public void Combine(IRankedItem value) { this.m_Parent = value; }

  /// <summary>
  /// Gets or sets the index of the heap.
  /// </summary>
  /// <value>The index of the heap.</value>
  public int HeapIndex {
    get
    {
      return this.m_HeapIndex;
    }
    set {
      this.m_HeapIndex = value;
    }
  }
  /// <summary>
  /// Nodes are ordered by rank, which is weight plus count. For example, weight 5 and count 3 rank
  /// as 8 and sort before a node ranked 9.
  /// </summary>
  public int CompareTo(IRankedItem other)
  {
    return this.GetRank().CompareTo(other.GetRank());
  }
  /// <summary>
  /// Destroys this instance.
  /// </summary>
  protected override void _DisposeInternal()
  {
    this.Reset();
  }

  /// <summary>
  /// Reinitialize the specified x and y.
  /// </summary>
  /// <param name="x">The x coordinate.</param>
  /// <param name="y">The y coordinate.</param>
  private void Reinitialize (int x, int y)
  {
    // Clearing the node first means a reused node keeps no weight, parent or heap slot from its
    // earlier use.
    this.Reset();
    this.m_X = x;
    this.m_Y = y;
  }

  /// <summary>
  /// Reset this instance.
  /// </summary>
  private void Reset ()
  {
    this.m_X = 0;
    this.m_Y = 0;
    this.AddAmount(0);
    this.SetPriority(0);
    this.Combine(default(Duration));
    this.Combine((IRankedItem)null);
    // A heap index of -1 marks the node as not in any heap.
    this.HeapIndex = -1;
  }

  public static PooledHeapNodePool GetPool()
  {
    return PooledHeapNode.m_Pool;
  }

  /// <summary>
  /// Object pool for the nodes.
  /// </summary>
  public sealed class PooledHeapNodePool : Mineria.Data.ObjectPool<PooledHeapNode>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PooledHeapNodePool"/> class.
    /// </summary>
    public PooledHeapNodePool (int capacity) : base (capacity)
    {
    }

    /// <summary>
    /// Creates an instance.
    /// </summary>
    /// <returns>The instance.</returns>
    protected override PooledHeapNode _CreateInstance ()
    {
      return new PooledHeapNode ();
    }

    /// <summary>
    /// Reinitializes the instance.
    /// </summary>
    /// <param name="instance">Instance.</param>
    /// <param name="arguments">Arguments.</param>
    protected override void _ReinitializeInstance (PooledHeapNode instance, params object[] arguments)
    {
      // The pool expects exactly two boxed int arguments, x then y. Any other shape throws on the
      // cast.
      instance.Reinitialize ((int)arguments [0], (int)arguments [1]);
    }

    /// <summary>
    /// Resets the instance.
    /// </summary>
    /// <param name="instance">Instance.</param>
    protected override void _ResetInstance (PooledHeapNode instance)
    {
      instance.Reset ();
    }

    /// <summary>
    /// Releases the instance.
    /// </summary>
    /// <param name="instance">Instance.</param>
    protected override void _ReleaseInstance (PooledHeapNode instance)
    {
      // Releasing disposes the node, and disposing resets it through _DisposeInternal.
      instance.Dispose ();
    }
  }

}
