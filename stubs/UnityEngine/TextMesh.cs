// Stand-in for the engine's TextMesh: keeps its text and colour; draws nothing.
namespace UnityEngine
{
	public class TextMesh : Component
	{
		public string text { get; set; }
		public Color color { get; set; } = Color.white;
	}
}
