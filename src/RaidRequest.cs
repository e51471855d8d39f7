/*
 * Typed request sending PlayerDataRequest bodies and receiving ItemsResponse replies.
 */
using Mineria;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
public sealed class RaidRequest : ServerRequest<PlayerDataRequest, ItemsResponse>
{
    public RaidRequest() : base(81, StringTable.Get(-474690309))
    {
    }
}
