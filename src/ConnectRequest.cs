/*
 * Declares a server request with code 102 that has error display turned on.
 */
using Mineria.Network;

public sealed class ConnectRequest : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
	public ConnectRequest() : base(102, "TransactionUpdateInfo")
	{
		this.SetShowErrors(true);
	}
}
