// Stand-in for the engine's Sprite: a part of a texture, keeping its rectangle.
namespace UnityEngine
{
	public class Sprite : Object
	{
		public Rect rect { get; private set; }
		public Texture2D texture { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite { texture = texture, rect = rect };
		}
	}
}
