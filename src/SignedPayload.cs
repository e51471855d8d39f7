/// <summary>
/// Signed payload.
/// </summary>
public sealed class SignedPayload
{
	/// <summary>
	/// The json text and its signature travel together under these exact keys.
	/// </summary>
	[StringKey("json")]
	public string Json;
	[StringKey("signature")]
	public string Signature;
}
