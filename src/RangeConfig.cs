/// <summary>
/// Holds five integer settings, each serialized under the one-letter key given by its attribute.
/// </summary>
public sealed class RangeConfig
{
    [StringKey("A")]
    public int level;

    [StringKey("B")]
    public int minValue;

    [StringKey("C")]
    public int maxValue;

    [StringKey("D")]
    public int step;

    [StringKey("E")]
    public int count;
}
