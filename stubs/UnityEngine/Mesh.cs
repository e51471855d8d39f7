// Stand-in for the engine's Mesh: keeps its vertices, uvs, triangles and colours.
namespace UnityEngine
{
	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; }
		public Vector2[] uv { get; set; }
		public int[] triangles { get; set; }
		public Color[] colors { get; set; }
		public Color32[] colors32 { get; set; }

		public void RecalculateNormals()
		{
		}
	}
}
