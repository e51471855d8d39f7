/*
 * Declares server request code 229, sending LookupRequest and expecting BaseResponse.
 */
using Mineria.Network;
using Mineria.Utils;

public sealed class ProfileRequest : ServerRequest<LookupRequest, BaseResponse>
{
	public ProfileRequest(): base(229, StringTable.igx(-474687392))
	{
		return;
	}
}
