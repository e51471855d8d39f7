public sealed class LordInfoRequest2 : ServerRequest<ContinentRequest, GuildResponse>
{
    /// <summary>
    /// Fixed id and name for a ContinentRequest that returns GuildResponse.
    /// </summary>
    public LordInfoRequest2() : base(1002, "guild_overview")
    {
    }
}
