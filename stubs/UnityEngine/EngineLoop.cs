// The engine's frame loop, for the host and the tests: advances Time and runs the scripts' lifecycle and coroutines.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal static readonly List<Object> s_doomed = new List<Object>();

		/// <summary>True once Application.Quit was called: the host stops.</summary>
		public static bool HasQuit { get; internal set; }

		/// <summary>One frame: Start of new scripts, Update, coroutines, LateUpdate; objects given to Destroy end after each phase.</summary>
		public static void Step(float deltaTime)
		{
			Time.Advance(deltaTime);
			foreach (MonoBehaviour mb in MonoBehaviour.s_live.ToArray())
			{
				if (!mb.m_started && mb.isActiveAndEnabled && !mb.m_destroyed)
				{
					mb.m_started = true;
					mb.Call("Start", null, false);
				}
			}
			Flush();
			Each("Update");
			Coroutines();
			Each("LateUpdate");
		}

		/// <summary>Calls the method of that name (e.g. OnApplicationPause with true) on every active script, as the engine does on device events.</summary>
		public static void Send(string methodName, object value)
		{
			foreach (MonoBehaviour mb in MonoBehaviour.s_live.ToArray())
			{
				if (!mb.m_destroyed && mb.gameObject.activeInHierarchy)
				{
					mb.Call(methodName, value, true);
				}
			}
		}

		private static void Each(string methodName)
		{
			foreach (MonoBehaviour mb in MonoBehaviour.s_live.ToArray())
			{
				if (mb.m_started && mb.isActiveAndEnabled && !mb.m_destroyed)
				{
					mb.Call(methodName, null, false);
				}
			}
			Flush();
		}

		private static void Coroutines()
		{
			foreach (MonoBehaviour mb in MonoBehaviour.s_live.ToArray())
			{
				foreach (Coroutine co in mb.m_coroutines.ToArray())
				{
					if (!mb.m_destroyed)
					{
						co.Step();
					}
				}
				mb.m_coroutines.RemoveAll(co => co.m_done);
			}
			Flush();
		}

		private static void Flush()
		{
			while (s_doomed.Count > 0)
			{
				Object obj = s_doomed[0];
				s_doomed.RemoveAt(0);
				Object.DestroyImmediate(obj);
			}
		}
	}
}
