/// <summary>
/// Server request constructed with code 421 that sends a LordInfoRequest and expects a
/// MapCellResponse2.
/// </summary>
public sealed class HarvestRequest : ServerRequest<LordInfoRequest, MapCellResponse2>
{
    public HarvestRequest() : base(421, StringTable.GetString(-474693131))
    {
    }
}
