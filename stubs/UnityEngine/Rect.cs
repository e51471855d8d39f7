// Stand-in for the engine's Rect: a 2D rectangle from a position and a size.
namespace UnityEngine
{
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public float xMin { get { return x; } }
		public float yMin { get { return y; } }
		public float xMax { get { return x + width; } }
		public float yMax { get { return y + height; } }
		public Vector2 center { get { return new Vector2(x + width * 0.5f, y + height * 0.5f); } }

		/// <summary>True for a point inside, on the low edges included and the high edges not.</summary>
		public bool Contains(Vector2 point)
		{
			return point.x >= x && point.y >= y && point.x < xMax && point.y < yMax;
		}
	}
}
