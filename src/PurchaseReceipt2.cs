/// <summary>
/// Purchase receipt record with order, package, product, time, state, payload and token fields,
/// each bound to the string key on its attribute.
/// </summary>
public sealed class PurchaseReceipt2
{
	[StringKey("orderId")]
	public string OrderId;

	[StringKey("packageName")]
	public string PackageName;

	[StringKey("productId")]
	public string ProductId;

	[StringKey("purchaseTime")]
	public long PurchaseTime;

	[StringKey("purchaseState")]
	public int PurchaseState;

	[StringKey("developerPayload")]
	public string DeveloperPayload;

	[StringKey("purchaseToken")]
	public string PurchaseToken;
}
