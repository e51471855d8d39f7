// Stand-in for the engine's RaycastHit: what a ray hit (the stand-in's rays hit nothing).
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider { get; }
	}
}
