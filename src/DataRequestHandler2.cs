/// <summary>
/// Request id 1000, sending a continent request and receiving a guild response.
/// </summary>
public sealed class DataRequestHandler2 : ServerRequest<ContinentRequest, GuildResponse>
{
    public DataRequestHandler2()
      : base(1000, StringTable.Get(-474692714))
    {
    }
}
