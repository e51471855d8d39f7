// Stand-in for the engine's app store channel configuration.
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public interface IUnityChannelConfiguration : IStoreConfiguration
	{
		bool fetchReceiptPayloadOnPurchase { get; set; }
	}
}
