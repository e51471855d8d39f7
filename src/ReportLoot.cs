/// <summary>
/// An amount and an item list, keyed by StringKey names A and B.
/// </summary>
public sealed class ReportLoot
{
    [StringKey("A")]
    public long Amount;
    [StringKey("B")]
    public SH.Model.Item[] Items;
}
