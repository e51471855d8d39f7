// Stand-in for the engine's Random: int ranges exclude the max, float ranges include it.
namespace UnityEngine
{
	public static class Random
	{
		private static readonly System.Random s_Random = new System.Random();

		/// <summary>A float from 0 to 1, both included.</summary>
		public static float value
		{
			get { return s_Random.Next(0x1000001) / (float)0x1000000; }
		}

		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			return min < max ? s_Random.Next(min, max) : max + 1 + s_Random.Next(min - max);
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do
				{
					v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				}
				while (v.sqrMagnitude > 1f);
				return v;
			}
		}
	}
}
