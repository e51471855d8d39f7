// Stand-in for the engine's store extension provider.
namespace UnityEngine.Purchasing
{
	public interface IExtensionProvider
	{
	}
}
