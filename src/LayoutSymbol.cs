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

} // End of class: LayoutSymbol
