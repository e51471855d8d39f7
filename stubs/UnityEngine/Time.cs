// Stand-in for the engine's Time: the clock that the frame loop (EngineLoop) advances.
namespace UnityEngine
{
	public static class Time
	{
		private static float s_timeScale = 1f;

		public static float time { get; private set; }

		public static float deltaTime { get; private set; }

		public static float unscaledTime { get; private set; }

		/// <summary>The loop's unscaled time: the host steps the loop with real elapsed time to make it real.</summary>
		public static float realtimeSinceStartup
		{
			get { return unscaledTime; }
		}

		public static int frameCount { get; private set; }

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value; }
		}

		internal static void Advance(float unscaledDelta)
		{
			frameCount++;
			deltaTime = unscaledDelta * s_timeScale;
			time += deltaTime;
			unscaledTime += unscaledDelta;
		}
	}
}
