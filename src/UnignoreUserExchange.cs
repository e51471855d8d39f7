public sealed class UnignoreUserExchange : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
	public UnignoreUserExchange() : base(116, StringTable.Get(-474691346))
	{
		// Errors from this request are not shown to the player.
		SetShowErrors(false);
	}
}
