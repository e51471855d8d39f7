/*
 * Server request 1204, "LookupLogic", sending a LookupRequest.
 */
using Mineria.Network;

public sealed class LookupNetTask : ServerRequest<LookupRequest, BaseResponse>
{
   public LookupNetTask() : base(1204, "LookupLogic")
   {
   }
}
