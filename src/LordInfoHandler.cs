/*
 * Pairs LordInfoRequest with ResultResponse through the base ServerRequest.
 */
using Mineria.Network;

using SH.Model;

public sealed class LordInfoHandler : ServerRequest<LordInfoRequest, ResultResponse>
{
    public LordInfoHandler()
        : base(403, StringTable.Get(-474692651))
    {

    }
}
