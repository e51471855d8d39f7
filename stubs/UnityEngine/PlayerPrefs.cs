// Stand-in for the engine's PlayerPrefs: kept in memory for the run.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

		public static int GetInt(string key, int defaultValue = 0)
		{
			return s_values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			s_values[key] = value;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return s_values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			s_values[key] = value;
		}

		public static bool HasKey(string key)
		{
			return s_values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			s_values.Remove(key);
		}

		public static void Save()
		{
		}
	}
}
