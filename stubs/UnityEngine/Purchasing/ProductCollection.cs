// Stand-in for the engine's product collection.
namespace UnityEngine.Purchasing
{
	public class ProductCollection
	{
		internal ProductCollection(Product[] products)
		{
			all = products;
		}

		public Product[] all { get; private set; }
	}
}
