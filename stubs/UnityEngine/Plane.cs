// Stand-in for the engine's Plane: a unit normal through a point, with ray intersection.
namespace UnityEngine
{
	public struct Plane
	{
		/// <summary>Below this, a ray counts as running along the plane.</summary>
		private const float Parallel = 1e-6f;

		private Vector3 normal;
		private Vector3 point;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			normal = inNormal.normalized;
			point = inPoint;
		}

		/// <summary>True when the ray meets the plane ahead of its origin; enter is the distance along it, 0 for a ray along the plane.</summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(normal, ray.direction);
			if (Mathf.Abs(along) < Parallel)
			{
				enter = 0f;
				return false;
			}
			enter = Vector3.Dot(normal, point - ray.origin) / along;
			return enter > 0f;
		}
	}
}
