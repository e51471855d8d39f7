/*
 * Typed server request: sends a PlayerActionRequest and expects a CityOverviewResponse back.
 */
using Mineria.Network;

public sealed class MarchRequest : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
    // Methods
    public MarchRequest()
        : base(0x9d, StringTable.igx(-474685867))
    {
    }
}
