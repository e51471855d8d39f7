// Stand-in for the engine's GameObject: a plain object model that lets the project's code run.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class GameObject : Object
	{
		/// <summary>Every GameObject of the running scene(s); assets such as loaded prefabs are not in it.</summary>
		internal static readonly List<GameObject> s_scene = new List<GameObject>();

		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_kept;
		internal bool m_placeholder;
		internal bool m_asset;
		private bool m_active = true;
		private Transform m_transform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			s_scene.Add(this);
		}

		/// <summary>A placeholder; when asset, of no scene (a loaded prefab): not updated, not found, not ended by a scene load.</summary>
		internal GameObject(string name, bool asset) : this(name)
		{
			m_placeholder = true;
			if (asset)
			{
				s_scene.Remove(this);
				m_asset = true;
			}
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public int layer { get; set; }

		public string tag { get; set; } = "Untagged";

		public bool activeSelf
		{
			get { return m_active; }
		}

		public bool activeInHierarchy
		{
			get { return m_active && !m_asset && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (value == m_active || m_destroyed)
			{
				return;
			}
			bool was = activeInHierarchy;
			m_active = value;
			if (activeInHierarchy != was)
			{
				m_transform.Broadcast(value);
			}
		}

		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split(new char[] { '/' }, 2);
			foreach (GameObject go in s_scene.ToArray())
			{
				if (!go.m_destroyed && go.activeInHierarchy && go.name == parts[0] && (parts.Length == 1 || go.transform.parent == null))
				{
					if (parts.Length == 1)
					{
						return go;
					}
					Transform t = go.transform.Find(parts[1]);
					if (t != null && t.gameObject.activeInHierarchy)
					{
						return t.gameObject;
					}
				}
			}
			return null;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_gameObject = this;
			m_components.Add(c);
			if (c is MonoBehaviour mb)
			{
				mb.Added();
			}
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c) && !c.m_destroyed)
				{
					return c;
				}
			}
			return Invent(type);
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
			{
				if (c.GetType().Name == type && !c.m_destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			Collect(list, false, true);
			return list.ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c) && !c.m_destroyed)
				{
					list.Add(c);
				}
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		public Component GetComponentInChildren(Type type)
		{
			Component[] found = GetComponentsInChildren(type);
			return found.Length > 0 ? found[0] : Invent(type);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(list, true, includeInactive);
			return list.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			List<Component> list = new List<Component>();
			Collect(list, true, false);
			return list.FindAll(c => type.IsInstanceOfType(c)).ToArray();
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null);
		}

		/// <summary>Calls the method of that name on each script of this object; none is logged as an error, as the engine does.</summary>
		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			foreach (Component c in m_components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_destroyed)
				{
					received |= mb.Call(methodName, value, true);
				}
			}
			if (!received)
			{
				Debug.LogError("SendMessage: no script on '" + name + "' has a method " + methodName + ".");
			}
		}

		private void Collect<T>(List<T> list, bool children, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy && !m_asset)
			{
				return;
			}
			foreach (Component c in m_components)
			{
				if (c is T t && !c.m_destroyed)
				{
					list.Add(t);
				}
			}
			if (children)
			{
				foreach (Transform child in m_transform.m_children.ToArray())
				{
					child.gameObject.Collect(list, true, includeInactive);
				}
			}
		}

		/// <summary>A placeholder adds a blank component that it was asked for and lacks.</summary>
		private Component Invent(Type type)
		{
			if (!m_placeholder || m_destroyed || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
			{
				return null;
			}
			return AddComponent(type);
		}

		/// <summary>Runs Awake and OnEnable of the scripts of a newly made hierarchy.</summary>
		internal void Spawn()
		{
			if (activeInHierarchy)
			{
				m_transform.Broadcast(true);
			}
		}

		internal GameObject CloneTree(Transform parent, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(name);
			map[this] = copy;
			map[m_transform] = copy.m_transform;
			copy.layer = layer;
			copy.tag = tag;
			copy.m_active = m_active;
			copy.m_placeholder = m_placeholder;
			Transform t = copy.m_transform;
			t.m_parent = parent;
			parent?.m_children.Add(t);
			t.CopyPose(m_transform);
			foreach (Component c in m_components)
			{
				if (!(c is Transform) && !c.m_destroyed)
				{
					Component cc = c.CloneFor(copy);
					copy.m_components.Add(cc);
					map[c] = cc;
				}
			}
			foreach (Transform child in m_transform.m_children)
			{
				child.gameObject.CloneTree(t, map);
			}
			return copy;
		}

		/// <summary>Ends this object, its children and its components (OnDisable, OnDestroy) and takes it off its parent.</summary>
		internal void End()
		{
			if (m_destroyed)
			{
				return;
			}
			if (activeInHierarchy)
			{
				m_transform.Broadcast(false);
			}
			m_transform.EndTree();
			m_transform.SetParent(null);
		}

		internal void EndSelf()
		{
			foreach (Component c in m_components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					mb.Ended();
				}
				c.m_destroyed = true;
			}
			m_destroyed = true;
			s_scene.Remove(this);
		}
	}
}
