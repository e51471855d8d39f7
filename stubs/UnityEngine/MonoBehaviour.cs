// Stand-in for the engine's MonoBehaviour: a plain object model that lets the project's code run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		/// <summary>The scripts that have woken (Awake) and are not ended, in the order they woke.</summary>
		internal static readonly List<MonoBehaviour> s_live = new List<MonoBehaviour>();
		private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

		internal bool m_started;
		private bool m_awoken;
		private bool m_onEnabled;
		internal List<Coroutine> m_coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("StartCoroutine on '" + name + "': the object is inactive, so the coroutine does not run.");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_stack.Push(routine);
			m_coroutines.Add(co);
			co.MoveNext();
			return co;
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Coroutine co = new Coroutine();
			co.m_invoke = methodName;
			co.m_stack.Push(Repeat(methodName, time, repeatRate));
			m_coroutines.Add(co);
			co.MoveNext();
		}

		public void CancelInvoke(string methodName)
		{
			foreach (Coroutine co in m_coroutines)
			{
				if (co.m_invoke == methodName)
				{
					co.m_done = true;
				}
			}
		}

		private IEnumerator Repeat(string methodName, float time, float repeatRate)
		{
			yield return new WaitForSeconds(time);
			while (true)
			{
				Call(methodName, null, false);
				yield return new WaitForSeconds(repeatRate);
			}
		}

		/// <summary>Calls this script's method of that name (of any access) by reflection; an exception it throws is logged. False when there is none.</summary>
		internal bool Call(string methodName, object value, bool withValue)
		{
			Type type = GetType();
			if (!s_methods.TryGetValue((type, methodName), out MethodInfo method))
			{
				for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == methodName && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters)
						{
							method = m;
							break;
						}
					}
				}
				s_methods[(type, methodName)] = method;
			}
			if (method == null)
			{
				return false;
			}
			try
			{
				object result = method.Invoke(this, method.GetParameters().Length == 0 ? null : new object[] { withValue ? value : null });
				if (result is IEnumerator routine)
				{
					StartCoroutine(routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return true;
		}

		/// <summary>Added to an object: wakes at once when the object is active.</summary>
		internal void Added()
		{
			if (gameObject.activeInHierarchy)
			{
				Activated(true);
			}
		}

		/// <summary>Its object became active (Awake the first time, then OnEnable) or inactive (OnDisable, its coroutines stop).</summary>
		internal void Activated(bool active)
		{
			if (active)
			{
				if (!m_awoken)
				{
					m_awoken = true;
					s_live.Add(this);
					Call("Awake", null, false);
					if (m_destroyed || !gameObject.activeInHierarchy)
					{
						return;
					}
				}
				EnabledChanged();
			}
			else
			{
				if (m_onEnabled)
				{
					m_onEnabled = false;
					Call("OnDisable", null, false);
				}
				m_coroutines.RemoveAll(co => co.m_invoke == null);
			}
		}

		internal override void EnabledChanged()
		{
			if (!m_awoken || m_destroyed || !gameObject.activeInHierarchy || enabled == m_onEnabled)
			{
				return;
			}
			m_onEnabled = enabled;
			Call(enabled ? "OnEnable" : "OnDisable", null, false);
		}

		/// <summary>Being ended: OnDisable if enabled, OnDestroy if it had woken.</summary>
		internal void Ended()
		{
			if (m_onEnabled)
			{
				m_onEnabled = false;
				Call("OnDisable", null, false);
			}
			if (m_awoken)
			{
				m_awoken = false;
				s_live.Remove(this);
				Call("OnDestroy", null, false);
			}
			m_coroutines.Clear();
		}

		internal override void End()
		{
			if (!m_destroyed)
			{
				Ended();
				base.End();
			}
		}

		internal override Component CloneFor(GameObject copy)
		{
			MonoBehaviour mb = (MonoBehaviour)base.CloneFor(copy);
			mb.m_awoken = false;
			mb.m_started = false;
			mb.m_onEnabled = false;
			mb.m_coroutines = new List<Coroutine>();
			return mb;
		}
	}
}
