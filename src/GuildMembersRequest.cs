/// <summary>
/// Server request with code 409, LordInfoRequest to MapCellResponse2.
/// </summary>
public sealed class GuildMembersRequest : ServerRequest<LordInfoRequest, MapCellResponse2> {

	public GuildMembersRequest()
		: base(409, StringTable.igx(-474692790)) {
	}
}
