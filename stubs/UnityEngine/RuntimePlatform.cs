// Stand-in for the engine's RuntimePlatform: the platforms the code and the stand-in name.
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		Android = 11,
		LinuxPlayer = 13
	}
}
