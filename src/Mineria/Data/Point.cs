namespace Mineria.Data
{
	/// <summary>
	/// A point of whole map coordinates.
	/// </summary>
	public class Point
	{
		public Point()
		{
		}

		public Point(long x, long y)
		{
			X = x;
			Y = y;
		}

		public long X;
		public long Y;

		public static explicit operator UnityEngine.Vector2(Point pt)
		{
			return new UnityEngine.Vector2(pt.X, pt.Y);
		}
	}
}
