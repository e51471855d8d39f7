/// <summary>
/// Request 123; errors are not turned on here.
/// </summary>
public sealed class LoginRequest2 : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
	public LoginRequest2()
		: base(123, StringTable.igx(-474691732))
	{
	}
}
