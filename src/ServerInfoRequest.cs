using Mineria.Network;

public sealed class ServerInfoRequest : ServerRequest<LookupRequest, BaseResponse>
{
	/// <summary>
	/// Request with id 1207.
	/// </summary>
	public ServerInfoRequest() : base(1207, StringTable.Get(-474687317))
	{
	}
}
