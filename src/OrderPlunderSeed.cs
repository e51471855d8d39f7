/// <summary>
/// Container class for a request that is sent without showing errors.
/// </summary>
public sealed class OrderPlunderSeed : ServerRequest<Mineria.Network.BaseRequest, ServerTimeResponse>
{
    /// <summary>
    /// Request id 0; errors are not shown and the request is sent asynchronously.
    /// </summary>
    public OrderPlunderSeed() : base(0, StringTable.Get(-474690497))
    {
        SetShowErrors(false);
        SetAsync(true);
    }
}
