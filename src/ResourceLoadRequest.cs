/// <summary>
/// Resource load request.
/// </summary>
public sealed class ResourceLoadRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ResourceLoadRequest"/> class.
	/// </summary>
	public ResourceLoadRequest()
		: base(909, "GBRReq")
	{
	}
}
