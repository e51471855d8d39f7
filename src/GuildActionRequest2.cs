/// <summary>
/// Server request 407: sends a LordInfoRequest and expects a MapCellResponse2.
/// </summary>
public sealed class GuildActionRequest2 : ServerRequest<LordInfoRequest, MapCellResponse2>
{
    public GuildActionRequest2()
        : base(407, "fetchruinemblem")
    {
    }

}
