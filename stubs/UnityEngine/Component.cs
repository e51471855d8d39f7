// Stand-in for the engine's Component: a plain object model that lets the project's code run.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject.transform; }
		}

		public override string name
		{
			get { return m_gameObject.name; }
			set { m_gameObject.name = value; }
		}

		public string tag
		{
			get { return m_gameObject.tag; }
			set { m_gameObject.tag = value; }
		}

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return m_gameObject.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return m_gameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_gameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_gameObject.GetComponentsInChildren<T>();
		}

		public void SendMessage(string methodName)
		{
			m_gameObject.SendMessage(methodName, null);
		}

		/// <summary>A copy of this component for the copy of its object (Instantiate).</summary>
		internal virtual Component CloneFor(GameObject copy)
		{
			Component c = (Component)MemberwiseClone();
			c.m_gameObject = copy;
			return c;
		}

		/// <summary>Takes this component off its object (Destroy of a component).</summary>
		internal virtual void End()
		{
			if (this is Transform)
			{
				return;
			}
			m_destroyed = true;
			m_gameObject.m_components.Remove(this);
		}
	}
}
