/*
 * Server request 80 taking PlayerDataRequest and returning ItemsResponse, with error display
 * turned off.
 */
using SH.Model;

public sealed class MailboxRequest : ServerRequest<PlayerDataRequest, ItemsResponse>
{
	public MailboxRequest() : base(80, Local.ApiShopRefresh)
	{
		base.SetShowErrors(false);
	}
}
