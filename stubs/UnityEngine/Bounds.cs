// Stand-in for the engine's Bounds: an axis-aligned box between two corners.
namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 min;
		public Vector3 max;

		public Bounds(Vector3 center, Vector3 size)
		{
			min = center - size * 0.5f;
			max = center + size * 0.5f;
		}

		public Vector3 center { get { return (min + max) * 0.5f; } }
		public Vector3 size { get { return max - min; } }
		public Vector3 extents { get { return size * 0.5f; } }

		/// <summary>Grows the box to take in the point.</summary>
		public void Encapsulate(Vector3 point)
		{
			min = new Vector3(Mathf.Min(min.x, point.x), Mathf.Min(min.y, point.y), Mathf.Min(min.z, point.z));
			max = new Vector3(Mathf.Max(max.x, point.x), Mathf.Max(max.y, point.y), Mathf.Max(max.z, point.z));
		}

		/// <summary>Grows the box to take in the other box.</summary>
		public void Encapsulate(Bounds other)
		{
			Encapsulate(other.min);
			Encapsulate(other.max);
		}
	}
}
