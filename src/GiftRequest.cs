/*
 * Request payload carrying a single gift id, serialized under key A.
 */
using Mineria.Network;

public sealed class GiftRequest : BaseRequest
{
	[StringKey("A")] public int GiftId;
}
