// Stand-in for the engine's MeshFilter: holds the mesh of its object.
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
		/// <summary>The stand-in keeps one mesh, which both names give.</summary>
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}
}
