/// <summary>
/// Holds store, transaction id and payload strings, each tagged with a StringKey of the same name.
/// </summary>
public sealed class PaymentReceipt
{
	public PaymentReceipt() { }
	[StringKey("Store")]
	public string Store;

	[StringKey("TransactionID")]
	public string TransactionID;

	[StringKey("Payload")]
	public string Payload;
}
