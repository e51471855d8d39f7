// Stand-in for the engine's WWWForm: the fields of a form post.
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
	public class WWWForm
	{
		private readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			m_fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		internal HttpContent Content()
		{
			return new FormUrlEncodedContent(m_fields);
		}
	}
}
