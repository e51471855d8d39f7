/// <summary>
/// Request id 1000, sending a continent request and receiving a guild response.
/// </summary>
public sealed class BookmarkUpdateRequest : ServerRequest<ContinentRequest, GuildResponse>
{
    public BookmarkUpdateRequest()
      : base(1000, StringTable.Get(-474692714))
    {
    }
}
