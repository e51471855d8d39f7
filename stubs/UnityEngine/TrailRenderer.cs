// Stand-in for the engine's TrailRenderer: draws nothing.
namespace UnityEngine
{
	public class TrailRenderer : Renderer
	{
	}
}
