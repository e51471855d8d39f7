/// <summary>
/// Container class for a pair of values.
/// </summary>
public sealed class LabelledPairRecord
{
    /// <summary>
    /// The first value.
    /// </summary>
    [StringKey("A")]
    public System.Int32 LeftValue;

    /// <summary>
    /// The second value.
    /// </summary>
    [StringKey("B")]
    public System.Int32 RightValue;
}
