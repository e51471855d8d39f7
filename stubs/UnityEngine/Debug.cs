// Stand-in for the engine's Debug: writes the log to the console.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Out.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}

		/// <summary>Writes the exception as the engine logs it: type, message and stack trace.</summary>
		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine(exception);
		}
	}
}
