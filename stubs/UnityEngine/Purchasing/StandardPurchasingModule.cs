// Stand-in for the engine's standard purchasing module: it holds the store configuration.
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule : IPurchasingModule, IUnityChannelConfiguration
	{
		private StandardPurchasingModule()
		{
		}

		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}

		public bool fetchReceiptPayloadOnPurchase { get; set; }
	}
}
