// Stand-in for the engine's purchasing entry point: the store answers unpaid, so every purchase fails.
using System;

namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		/// <summary>Initializes at once with the configured products, which have no price.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StoreController controller = new StoreController(listener, builder.m_definitions.ConvertAll(d => new Product(d)).ToArray());
			listener.OnInitialized(controller, controller);
		}

		private sealed class StoreController : IStoreController, IExtensionProvider
		{
			private readonly IStoreListener m_Listener;

			public StoreController(IStoreListener listener, Product[] products)
			{
				m_Listener = listener;
				this.products = new ProductCollection(products);
			}

			public ProductCollection products { get; private set; }

			public void InitiatePurchase(string productId, string payload)
			{
				Product product = Array.Find(products.all, p => p.definition.id == productId);
				m_Listener.OnPurchaseFailed(product, product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PurchasingUnavailable);
			}

			public void ConfirmPendingPurchase(Product product)
			{
			}
		}
	}
}
