using Mineria.Network;

/// <summary>
/// Reply of requests 805 and 806: a page of mail, or the one mail asked for.
/// </summary>
public sealed class ArmyListResponse : BaseResponse
{
    [StringKey("A")]
    public ArmyData[] Mails;
}
