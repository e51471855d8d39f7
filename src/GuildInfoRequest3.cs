/// <summary>
/// Pairs AccountRequestBody with BuildingUpgradeCompletedTask replies under the number 134.
/// </summary>
public sealed class GuildInfoRequest3 : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    public GuildInfoRequest3() : base(134, StringTable.GetString(-474691030))
    {
    }
}
