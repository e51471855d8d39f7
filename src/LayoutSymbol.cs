/// <summary>
/// A symbol used in a layout.
/// </summary>
public sealed class LayoutSymbol
{
    /// <summary>
    /// The symbol.
    /// </summary>
    [StringKey("Symbol")]
    public string Symbol;

    /// <summary>
    /// The index.
    /// </summary>
    [StringKey("Index")]
    public byte Index;

    /// <summary>
    /// The order.
    /// </summary>
    [StringKey("Order")]
    public int Order;

    /// <summary>
    /// Other names of Symbol and Index.
    /// </summary>
    [Singleton] public string efe { get { return Symbol; } }

    [Singleton] public byte eff { get { return Index; } }

} // End of class: LayoutSymbol
