/*
 * Server request 904 taking ProfileUpdateRequest and returning PlayerSyncResponse, with error
 * display turned off.
 */
using SH.Model;

public sealed class ServerListRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
	public ServerListRequest() : base(904, Local.ApiHeroSkill)
	{
		base.SetShowErrors(false);
	}
}
