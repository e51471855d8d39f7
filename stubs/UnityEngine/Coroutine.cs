// Stand-in for the engine's Coroutine: a routine the frame loop steps (null, WaitForSeconds, nested IEnumerator or Coroutine, WWW until done).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal string m_invoke;
		internal bool m_done;
		private object m_wait;
		private float m_resumeAt;
		private int m_frame;

		internal Coroutine()
		{
		}

		/// <summary>Resumes the routine in the frame's coroutine phase if what it waits for has come.</summary>
		internal void Step()
		{
			if (m_done || m_frame == Time.frameCount)
			{
				return;
			}
			if ((m_wait is WaitForSeconds && Time.time < m_resumeAt) || (m_wait is Coroutine co && !co.m_done))
			{
				return;
			}
			MoveNext();
		}

		internal void MoveNext()
		{
			m_frame = Time.frameCount;
			while (!m_done)
			{
				if (m_stack.Count == 0)
				{
					m_done = true;
					return;
				}
				IEnumerator routine = m_stack.Peek();
				bool more;
				try
				{
					more = routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					m_done = true;
					return;
				}
				if (!more)
				{
					m_stack.Pop();
					continue;
				}
				m_wait = routine.Current;
				if (m_wait is IEnumerator inner)
				{
					m_stack.Push(inner);
					continue;
				}
				if (m_wait is WaitForSeconds w)
				{
					m_resumeAt = Time.time + w.m_seconds;
				}
				return;
			}
		}
	}
}
