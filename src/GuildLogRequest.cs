/// <summary>
/// Server request with code 6 whose errors are not shown.
/// </summary>
public sealed class GuildLogRequest : ServerRequest<DeviceInfoRequest, FullSyncResponse> {

	public GuildLogRequest()
		: base(6, StringTable.igx(-474690625)) {
		SetShowErrors(false);
	}
}
