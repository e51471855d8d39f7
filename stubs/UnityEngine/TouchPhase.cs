// Stand-in for the engine's TouchPhase.
namespace UnityEngine
{
	public enum TouchPhase
	{
		Ended,
		Canceled
	}
}
