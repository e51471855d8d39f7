/// <summary>
/// Request 101 with errors shown to the user.
/// </summary>
public sealed class ApiClient : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
	public ApiClient()
		: base(101, StringTable.igx(-474685829))
	{
		SetShowErrors(true);
	}
}
