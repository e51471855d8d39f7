/*
 * Pairs LookupRequest with BaseResponse for one fixed server endpoint.
 */
using Mineria.Network;

public sealed class LoadGameDataExchange : ServerRequest<LookupRequest, BaseResponse>
{
	public LoadGameDataExchange() : base(1200, StringTable.igx(-474687240))
	{
	}
}
