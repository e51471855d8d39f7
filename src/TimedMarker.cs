/// <summary>
/// Serialized pair of a tick count and a label under keys A and B.
/// </summary>
public sealed class TimedMarker
{
    [StringKey("A")] public long Ticks;
    [StringKey("B")] public string Label;
}
