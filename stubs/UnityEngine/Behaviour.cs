// Stand-in for the engine's Behaviour: a plain object model that lets the project's code run.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		private bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled != value)
				{
					m_enabled = value;
					EnabledChanged();
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && m_gameObject.activeInHierarchy; }
		}

		internal virtual void EnabledChanged()
		{
		}
	}
}
