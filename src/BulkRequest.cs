/*
 * Declares a server request taking a LookupRequest and returning BaseResponse, built with code
 * 1208.
 */
using Mineria.Network;

public sealed class BulkRequest : ServerRequest<LookupRequest, BaseResponse> 
{
	public BulkRequest() : base(1208, "TransactionUpdateCurrency")
	{
	}
}
