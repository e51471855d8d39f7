// Stand-in for the engine's purchase processing results.
namespace UnityEngine.Purchasing
{
	public enum PurchaseProcessingResult
	{
		Pending
	}
}
