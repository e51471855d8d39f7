/// <summary>
/// Pairs a model item with the formatter used for its drop.
/// </summary>
public sealed class ItemReward
{
    public SH.Model.Item Item;
    public ItemNameFormatter Drop;
}
