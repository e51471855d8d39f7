/// <summary>
/// Server request 143: sends AccountRequestBody and returns BuildingUpgradeCompletedTask.
/// </summary>
public sealed class BoardStateRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    public BoardStateRequest() : base(143, StringTable.igx(-474691468))
    {
    }
}
