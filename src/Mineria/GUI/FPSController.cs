using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// Runs the full frame rate while the screen is touched and the lower UI rate otherwise. While
	/// FPSLocked is set the rate is left as it is.
	/// </summary>
	public static class FPSController
	{
		private const int UI_FPS_HIGH = 60;

		/// <summary>
		/// The idle rate; the battery option sets it.
		/// </summary>
		public static int UI_FPS_LOW = 30;

		public static bool FPSLocked;

		public static void SwitchToHighFPS()
		{
			if (!FPSLocked)
			{
				Application.targetFrameRate = UI_FPS_HIGH;
			}
		}

		public static void SwitchToLowFPS()
		{
			if (!FPSLocked)
			{
				Application.targetFrameRate = UI_FPS_LOW;
			}
		}
	}
}
