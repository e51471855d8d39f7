/*
 * A request type with no logic of its own: it gives its base the code 414 and the name
 * "FetchShopInfo".
 */
using Mineria;
using Mineria.Network;

public sealed class GuildListRequest : ServerRequest<LordInfoRequest, MapCellResponse2>
{
	public GuildListRequest () : base(414, "FetchShopInfo")
	{
	}
}
