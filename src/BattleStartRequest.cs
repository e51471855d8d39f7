/// <summary>
/// Quest donation request.
/// </summary>
public sealed class BattleStartRequest : ServerRequest<LordInfoRequest, MapCellResponse2>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BattleStartRequest"/> class.
	/// </summary>
	public BattleStartRequest()
		: base(422, "QuestDonation")
	{
		// Errors from this request are not shown to the user automatically.
		this.SetShowErrors(false);
	}
}
