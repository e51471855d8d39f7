// Stand-in for the engine's KeyCode: the keys the code asks Input about.
namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27,
		Space = 32,
		Alpha0 = 48,
		Alpha1,
		Alpha2,
		Alpha3,
		Alpha4,
		Alpha5,
		Alpha6,
		Alpha7,
		Alpha8,
		Alpha9
	}
}
