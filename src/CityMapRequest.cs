/*
 * Typed request sending ProfileUpdateRequest bodies and receiving PlayerSyncResponse replies.
 */
using Mineria;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
public sealed class CityMapRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    public CityMapRequest() : base(916, StringTable.Get(-474686098))
    {
    }
}
