// Stand-in for the engine's Animator: keeps its float parameters; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

		public float GetFloat(string name)
		{
			float v;
			m_Floats.TryGetValue(name, out v);
			return v;
		}

		public void SetFloat(string name, float value)
		{
			m_Floats[name] = value;
		}

		public void SetInteger(string name, int value)
		{
		}

		public void SetTrigger(string name)
		{
		}

		public void Play(string stateName)
		{
		}
	}
}
