/*
 * Declares a server request with code 502 that has error display turned off.
 */
using Mineria.Network;

public sealed class SubmitRequest : ServerRequest<MarchRequest2, ResultResponse>
{
	public SubmitRequest() : base(502, "TransactionVerifyPurchase")
	{
		this.SetShowErrors(false);
	}
}
