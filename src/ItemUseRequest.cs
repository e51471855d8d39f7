/// <summary>
/// Get Quest donation.
/// </summary>
public sealed class ItemUseRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ItemUseRequest"/> class.
	/// </summary>
	public ItemUseRequest()
		: base(940, "GetQuestDonation")
	{
	}
}
