public sealed class IdentifiedValue
{
    /// <summary>
    /// Sent under the short key ID.
    /// </summary>
    [StringKey("ID")]
    public string Id;

    /// <summary>
    /// Sent under the short key A.
    /// </summary>
    [StringKey("A")]
    public int Value;

    /// <summary>
    /// Other names of Id and Value, for a guild gift's state.
    /// </summary>
    [Singleton] public string GiftID { get { return Id; } }

    [Singleton] public string GiftId { get { return Id; } }

    [Singleton] public int GiftState { get { return Value; } }
}
