// Stand-in for the engine's Object: a plain object model that lets the project's code run.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private string m_name = "";
		internal bool m_destroyed;

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.m_destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !a;
			bool bNull = !b;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && !this;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static Object Instantiate(Object original)
		{
			return Clone(original);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Clone(original);
		}

		/// <summary>Ends the object after the current step of the frame loop, as the engine does.</summary>
		public static void Destroy(Object obj)
		{
			if (obj && !EngineLoop.s_doomed.Contains(obj))
			{
				EngineLoop.s_doomed.Add(obj);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (!obj)
			{
				return;
			}
			if (obj is GameObject go)
			{
				go.End();
			}
			else if (obj is Component c)
			{
				c.End();
			}
			else
			{
				obj.m_destroyed = true;
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go)
			{
				go.transform.root.gameObject.m_kept = true;
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = Find(type, true);
			return found.Count > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Find(typeof(T), false).ConvertAll(o => (T)o).ToArray();
		}

		/// <summary>The active objects of the scene (GameObjects and their components) of that type.</summary>
		private static List<Object> Find(Type type, bool first)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.s_scene)
			{
				if (!go.m_destroyed && go.activeInHierarchy)
				{
					if (type.IsInstanceOfType(go))
					{
						found.Add(go);
					}
					foreach (Component c in go.m_components)
					{
						if (type.IsInstanceOfType(c) && !c.m_destroyed)
						{
							found.Add(c);
						}
					}
					if (first && found.Count > 0)
					{
						break;
					}
				}
			}
			return found;
		}

		/// <summary>A copy of a GameObject with its children and components, references inside it pointing into the copy; other objects are copied shallowly.</summary>
		private static Object Clone(Object original)
		{
			if (!original)
			{
				throw new ArgumentException("Instantiate was given no object to copy.");
			}
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.m_name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject result = source.CloneTree(null, map);
			result.name = source.name + "(Clone)";
			foreach (object o in map.Values)
			{
				if (o is Component c && !(c is Transform))
				{
					Remap(c, map);
				}
			}
			result.Spawn();
			return original is GameObject ? result : (Object)map[original];
		}

		private static void Remap(Component c, Dictionary<object, object> map)
		{
			for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(object))
					{
						object v = f.GetValue(c);
						if (v != null && map.TryGetValue(v, out object nv))
						{
							f.SetValue(c, nv);
						}
					}
				}
			}
		}
	}
}
