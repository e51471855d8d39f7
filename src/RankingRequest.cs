/// <summary>
/// Server request that passes 924 and a looked-up name to its base.
/// </summary>
public sealed class RankingRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
	public RankingRequest():base(924, StringTable.Get(-474687089))
	{
	}
}
