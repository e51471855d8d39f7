/// <summary>
/// Server request 165, "GuildBuyIngotGiftLogic", sending a PlayerActionRequest.
/// </summary>
public sealed class RankNetTask : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
   public RankNetTask() : base(165, "GuildBuyIngotGiftLogic")
   {
   }
}
