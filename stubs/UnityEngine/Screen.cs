// Stand-in for the engine's Screen: a fixed portrait phone screen.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width
		{
			get { return 1080; }
		}

		public static int height
		{
			get { return 1920; }
		}

		public static float dpi
		{
			get { return 480f; }
		}

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}
}
