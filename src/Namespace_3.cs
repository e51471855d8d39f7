/// <summary>
/// Produces a name string for a given SH.Model.Item.
/// </summary>
public delegate string ItemNameFormatter(SH.Model.Item item);
