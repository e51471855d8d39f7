// Stand-in for the engine's Resources: no assets here, so each load gives a blank placeholder (a prefab is an empty GameObject named after the path).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		/// <summary>The same placeholder for the same path and type: a prefab GameObject (holding a blank component of that type, if one is asked), or a blank asset of that type.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			if (s_loaded.TryGetValue(key, out Object found) && found)
			{
				return found;
			}
			string name = path.Substring(path.LastIndexOf('/') + 1);
			Object asset = null;
			if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(GameObject) || typeof(Component).IsAssignableFrom(systemTypeInstance))
			{
				GameObject prefab = new GameObject(name, true);
				asset = systemTypeInstance.IsAssignableFrom(typeof(GameObject)) ? prefab : prefab.GetComponent(systemTypeInstance);
			}
			else if (!systemTypeInstance.IsAbstract)
			{
				asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
				asset.name = name;
			}
			s_loaded[key] = asset;
			return asset;
		}
	}
}
