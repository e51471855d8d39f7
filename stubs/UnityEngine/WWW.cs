// Stand-in for the engine's WWW: a GET, or a form POST, through HttpClient in the background; a coroutine yielding it waits until it is done.
using System;
using System.Collections;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IEnumerator, IDisposable
	{
		private static readonly HttpClient s_http = new HttpClient();

		private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		private volatile bool m_done;
		private byte[] m_bytes;
		private string m_error;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			Task.Run(() => Fetch(form));
		}

		public string url { get; private set; }

		public bool isDone
		{
			get { return m_done; }
		}

		/// <summary>Null on success, else the failure's text (e.g. "404 Not Found").</summary>
		public string error
		{
			get { return m_error; }
		}

		public byte[] bytes
		{
			get { return m_bytes ?? new byte[0]; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		private async Task Fetch(WWWForm form)
		{
			try
			{
				using HttpResponseMessage response = form == null
					? await s_http.GetAsync(url, m_cancel.Token)
					: await s_http.PostAsync(url, form.Content(), m_cancel.Token);
				m_bytes = await response.Content.ReadAsByteArrayAsync(m_cancel.Token);
				if (!response.IsSuccessStatusCode)
				{
					m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_error = e.Message;
			}
			m_done = true;
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		public void Dispose()
		{
			m_cancel.Cancel();
		}

		object IEnumerator.Current
		{
			get { return null; }
		}

		bool IEnumerator.MoveNext()
		{
			return !m_done;
		}

		void IEnumerator.Reset()
		{
		}
	}
}
