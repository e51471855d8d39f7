// Stand-in for the engine's purchasing initialization failure reasons.
namespace UnityEngine.Purchasing
{
	public enum InitializationFailureReason
	{
		PurchasingUnavailable
	}
}
