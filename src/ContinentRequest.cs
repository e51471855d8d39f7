/*
 * Request carrying a single MapBookmark payload under string key A.
 */
using Mineria.Network;

public sealed class ContinentRequest : Mineria.Network.BaseRequest
{
	[StringKey("A")]
	public MapBookmark Payload;
}
