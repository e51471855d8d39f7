// Stand-in for the engine's AndroidJNI: there is no Java here, so calls do nothing and return defaults.
using System;

namespace UnityEngine
{
	public struct jvalue
	{
	}

	public static class AndroidJNI
	{
		public static bool CallBooleanMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
		{
			return false;
		}

		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
		{
			return IntPtr.Zero;
		}
	}
}
