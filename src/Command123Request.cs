/// <summary>
/// Request 123; errors are not turned on here.
/// </summary>
public sealed class Command123Request : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
	public Command123Request()
		: base(123, StringTable.igx(-474691732))
	{
	}
}
