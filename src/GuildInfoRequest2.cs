public sealed class GuildInfoRequest2 : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse> {

	/// <summary>
	/// Request id 941 paired with a profile update request and player sync response.
	/// </summary>
	public GuildInfoRequest2()
		: base(941, StringTable.igx(-474686579)) {
	}
}
