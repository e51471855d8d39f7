// Stand-in for the engine's MeshFilter: holds the mesh of its object.
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}
}
