// Stand-in for the engine's AudioClip: a blank sound asset that Resources gives by name.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
	}
}
