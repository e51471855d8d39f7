// Stand-in for the engine's purchasing module interface.
namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule
	{
	}
}
