/*
 * ServerRequest built with base arguments 933 and "V.A.", pairing ProfileUpdateRequest with
 * PlayerSyncResponse.
 */
using Mineria.Data;

public sealed class UnitListRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    public UnitListRequest() : base(933, "V.A.")
    {
    }
}
