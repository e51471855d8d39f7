/*
 * Request type bound to id 922 and this path, keeping the base error-display setting.
 */
using LitJson;
using Mineria.Utils;
using Mineria.Data;

public sealed class GuildSettingsRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse> {
	public  GuildSettingsRequest(
	) : base( 922, "kuro/kCommon/DepositGuildResourceRequest" ) {
	}
}
