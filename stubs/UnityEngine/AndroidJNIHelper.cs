// Stand-in for the engine's AndroidJNIHelper: there is no Java here, so calls do nothing and return defaults.
using System;

namespace UnityEngine
{
	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature, bool isStatic)
		{
			return IntPtr.Zero;
		}

		public static jvalue[] CreateJNIArgArray(object[] args)
		{
			return new jvalue[args.Length];
		}

		public static ArrayType ConvertFromJNIArray<ArrayType>(IntPtr array)
		{
			return default(ArrayType);
		}
	}
}
