using Mineria.Network;

public sealed class CityInfoRequest : ServerRequest<LookupRequest, BaseResponse>
{
	/// <summary>
	/// Request with id 1207.
	/// </summary>
	public CityInfoRequest() : base(1207, StringTable.Get(-474687317))
	{
	}
}
