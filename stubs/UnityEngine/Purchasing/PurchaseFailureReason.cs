// Stand-in for the engine's purchase failure reasons.
namespace UnityEngine.Purchasing
{
	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ProductUnavailable,
		UserCancelled
	}
}
