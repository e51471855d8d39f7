// Stand-in for the engine's product kinds.
namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable
	}
}
