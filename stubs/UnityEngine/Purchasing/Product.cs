// Stand-in for the engine's purchasable product.
namespace UnityEngine.Purchasing
{
	public class Product
	{
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata();
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public string receipt { get; }
		public string transactionID { get; }
	}
}
