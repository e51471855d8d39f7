namespace Mineria.Network
{
	/// <summary>
	/// Base request contract / class
	/// </summary>
    public class BaseRequest
    {
		/// <summary>
		/// Authorization signature used for confirming valid API access
		/// </summary>
		[StringKey("ZZ")]
		public string Signature;
    }
}
