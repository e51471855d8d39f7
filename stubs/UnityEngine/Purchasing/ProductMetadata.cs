// Stand-in for the engine's product metadata: no store gave a price, so it is empty.
namespace UnityEngine.Purchasing
{
	public class ProductMetadata
	{
		public string localizedPriceString { get { return ""; } }
		public string isoCurrencyCode { get { return ""; } }
	}
}
