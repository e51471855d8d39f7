/// <summary>
/// Fetches a ranking list for RankingDialog.
/// </summary>
public sealed class DialogLauncher : ServerRequest<KeyValueRequest, BatchResponse>
{
	// Code and name unknown: 1301 lies between 1300 and 1302, the other KeyValueRequest requests.
	public DialogLauncher() : base(1301, null)
	{
	}
}
