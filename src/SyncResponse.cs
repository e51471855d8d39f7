using Mineria.Network;

/// <summary>
/// Response with a message, a code and a count.
/// </summary>
public sealed class SyncResponse : BaseResponse
{
    /// <summary>
    /// The message.
    /// </summary>
    [StringKey("A")]
    public string Message;

    /// <summary>
    /// The code.
    /// </summary>
    [StringKey("B")]
    public int Code;

    /// <summary>
    /// The count.
    /// </summary>
    [StringKey("C")]
    public int Count;
}
