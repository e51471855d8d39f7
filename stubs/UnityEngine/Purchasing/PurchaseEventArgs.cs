// Stand-in for the engine's purchase result (the store stand-in completes no purchase, so none is made).
namespace UnityEngine.Purchasing
{
	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; }
	}
}
