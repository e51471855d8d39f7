// Stand-in for the engine's Input: a device with no touches, keys, mouse or axes.
using System;

namespace UnityEngine
{
	public static class Input
	{
		public static int touchCount
		{
			get { return 0; }
		}

		public static Vector3 mousePosition
		{
			get { return Vector3.zero; }
		}

		public static Touch GetTouch(int index)
		{
			throw new ArgumentOutOfRangeException(nameof(index), "This device has no touches.");
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}

		public static bool GetMouseButton(int button)
		{
			return false;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return false;
		}

		public static float GetAxis(string axisName)
		{
			return 0f;
		}
	}
}
