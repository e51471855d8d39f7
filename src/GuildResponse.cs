/// <summary>
/// Container class for the response to a guild request.
/// </summary>
public sealed class GuildResponse : Mineria.Network.BaseResponse
{
    /// <summary>
    /// Read and written under key "A"; the key, not the field name, binds the value.
    /// </summary>
    [StringKey("A")]
    public MapBookmark Payload;
}
