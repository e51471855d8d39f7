/*
 * Request type bound to id 308 and this path, with error display turned off.
 */
using LitJson;
using Mineria.Utils;
using Mineria.Data;

public sealed class GuildMemberRequest : ServerRequest<CodeRedeemRequest, LoginResponse> {
	public  GuildMemberRequest(
	) : base( 308, "kuro/kCommon/GetGuildInfoRequest" ) {
		this.SetShowErrors( false );
	}
}
