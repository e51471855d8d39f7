public sealed class GuildProfileUpdateCall : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse> {

	/// <summary>
	/// Request id 941 paired with a profile update request and player sync response.
	/// </summary>
	public GuildProfileUpdateCall()
		: base(941, StringTable.igx(-474686579)) {
	}
}
