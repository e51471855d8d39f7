// Stand-in for the engine's store configuration interface.
namespace UnityEngine.Purchasing.Extension
{
	public interface IStoreConfiguration
	{
	}
}
