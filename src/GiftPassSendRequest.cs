/// <summary>
/// Pairs AccountRequestBody with BuildingUpgradeCompletedTask replies under the number 134.
/// </summary>
public sealed class GiftPassSendRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    public GiftPassSendRequest() : base(134, StringTable.GetString(-474691030))
    {
    }
}
