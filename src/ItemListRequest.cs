/*
 * Request body carrying an array of list entries under key "A".
 */
using Mineria.Network;

public sealed class ItemListRequest : BaseRequest
{
    [StringKey("A")]
    public ItemListEntry[] Items;
}
