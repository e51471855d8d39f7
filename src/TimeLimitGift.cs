/*
 * Defines a request fixed to 419 and "get", and a response carrying one server time.
 */
using System;
using Mineria.Network;

public sealed class GiftListRequest : ServerRequest<LordInfoRequest, MapCellResponse2>
{
	public GiftListRequest() : base(419, "get") { }
}

public sealed class ServerTimeResponse : BaseResponse
{
	[StringKey("A")]
	public DateTime ServerTime;
}
