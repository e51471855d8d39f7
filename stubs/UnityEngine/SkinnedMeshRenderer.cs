// Stand-in for the engine's SkinnedMeshRenderer: keeps its mesh; draws nothing.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}
}
