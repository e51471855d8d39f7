// Stand-in for the engine's store controller interface.
namespace UnityEngine.Purchasing
{
	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId, string payload);
		void ConfirmPendingPurchase(Product product);
	}
}
