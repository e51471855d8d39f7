using System;

namespace Mineria.Data
{
	/// <summary>
	/// A point of float coordinates.
	/// </summary>
	public class PointF
	{
		public PointF()
		{
		}

		public PointF(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float X;
		public float Y;

		public float Distance(PointF other)
		{
			return (float)Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
		}

		public static implicit operator UnityEngine.Vector2(PointF pt)
		{
			return new UnityEngine.Vector2(pt.X, pt.Y);
		}

		public static explicit operator PointF(UnityEngine.Vector2 v)
		{
			return new PointF(v.x, v.y);
		}

		public static explicit operator Fix64Point(PointF pt)
		{
			return new Fix64Point(pt.X, pt.Y);
		}
	}
}
