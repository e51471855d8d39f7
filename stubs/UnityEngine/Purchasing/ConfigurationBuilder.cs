// Stand-in for the engine's purchasing configuration: the products the store is asked to know.
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public class ConfigurationBuilder
	{
		private readonly IPurchasingModule m_Module;
		internal readonly List<ProductDefinition> m_definitions = new List<ProductDefinition>();

		private ConfigurationBuilder(IPurchasingModule module)
		{
			m_Module = module;
		}

		public static ConfigurationBuilder Instance(IPurchasingModule first)
		{
			return new ConfigurationBuilder(first);
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			m_definitions.Add(new ProductDefinition(id, type));
			return this;
		}

		/// <summary>The module's configuration of that kind.</summary>
		public T Configure<T>() where T : IStoreConfiguration
		{
			return (T)m_Module;
		}
	}
}
