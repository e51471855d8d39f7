/// <summary>
/// Field names map to the server's JSON keys. OfferIds can hold several offers.
/// </summary>
public sealed class GiftClaimInfo
{
	[StringKey("name")]
	public string Name;

	[StringKey("id")]
	public string Id;

	[StringKey("productId")]
	public string ProductId;

	[StringKey("offerId")]
	public string[] OfferIds;

	[StringKey("category")]
	public string Category;

	[StringKey("claimId")]
	public string ClaimId;
}
