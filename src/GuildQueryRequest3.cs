/*
 * Request type bound to id 413 and this path, with error display turned off.
 */
using Mineria.Data;

public sealed class GuildQueryRequest3 : ServerRequest<LordInfoRequest, MapCellResponse2> {
	public  GuildQueryRequest3(
	) : base( 413, "kuro/kCommon/EmptyWarehouseQueueRequest" ) {
		this.SetShowErrors( false );
	}
}
