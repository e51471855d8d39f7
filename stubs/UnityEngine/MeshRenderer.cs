// Stand-in for the engine's MeshRenderer: draws nothing.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
