/// <summary>
/// One entry of an item list request (ItemListRequest.Items); no caller reads its fields.
/// </summary>
public sealed class ItemListEntry
{
}
