/// <summary>
/// Pairs a string Id with an int Value under serialized keys ID and A.
/// </summary>
public sealed class IdentifiedValue
{
    [StringKey("ID")]
    public string Id;

    [StringKey("A")]
    public int Value;
}
