/// <summary>
/// Request 101 with errors shown to the user.
/// </summary>
public sealed class Command101Request : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
	public Command101Request()
		: base(101, StringTable.igx(-474685829))
	{
		SetShowErrors(true);
	}
}
