/// <summary>
/// String keys A, B and D map the serialized fields. Key C is not used here.
/// </summary>
public sealed class RankGroup
{
    [StringKey("A")]
    public int order;

    [StringKey("B")]
    public TimedEntry[] entries;

    [StringKey("D")]
    public string label;
}
