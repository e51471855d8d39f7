/*
 * Declares a server request with code 144 that uses the base request and response types.
 */
using Mineria.Network;

public sealed class GenericRequest : ServerRequest<Mineria.Network.BaseRequest, Mineria.Network.BaseResponse> 
{
	public GenericRequest() : base(144, "TransactionLink")
	{
	}
}
