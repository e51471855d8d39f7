/// <summary>
/// Fixes ServerRequest's type arguments to AccountRequestBody and BuildingUpgradeCompletedTask,
/// with code 133.
/// </summary>
public sealed class AsnRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    public AsnRequest() : base(133, StringTable.igx(-474691587)) { }
}
