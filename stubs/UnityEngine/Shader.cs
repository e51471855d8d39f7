// Stand-in for the engine's Shader: a named placeholder; nothing is drawn with it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		/// <summary>The one placeholder shader of that name.</summary>
		public static Shader Find(string name)
		{
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader))
			{
				shader = new Shader { name = name };
				s_Shaders[name] = shader;
			}
			return shader;
		}
	}
}
