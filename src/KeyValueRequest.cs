/*
 * Request body that carries two string values under keys B and C.
 */
using Mineria.Network;
using Mineria;

public sealed class KeyValueRequest : BaseRequest
{
	[StringKey("B")]
	public string FirstValue;
	
	[StringKey("C")]
	public string SecondValue;
}
