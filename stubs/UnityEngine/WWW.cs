// Stands in for UnityEngine.WWW and WWWForm (Unity 4): real HTTP (System.Net.Http), GET, or POST when a form or body is
// given, run in the background and polled on the main thread: isDone, text, bytes, error; `yield return www` waits for it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient();
		readonly Task m_Task;
		byte[] m_Bytes = new byte[0];
		string m_Error;

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			m_Task = Task.Run(async () =>
			{
				try
				{
					var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
					if (postData != null)
					{
						request.Content = new ByteArrayContent(postData);
						request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
					}
					if (headers != null)
						foreach (var h in headers)
							if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null)
							{
								request.Content.Headers.Remove("Content-Type");
								request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
							else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
					HttpResponseMessage response = await s_Client.SendAsync(request);
					m_Bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				catch (Exception e) { m_Error = e.GetBaseException().Message; }
			});
		}

		public string url { get; private set; }
		public bool isDone { get { return m_Task.IsCompleted; } }
		public string error { get { return isDone ? m_Error : null; } }
		public byte[] bytes { get { return isDone ? m_Bytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		/// <summary>
		/// Does nothing, so the request keeps running, whereas Unity's Dispose aborts a download in
		/// progress.
		/// </summary>
		public void Dispose() { }
	}

	public class WWWForm
	{
		readonly StringBuilder m_Data = new StringBuilder();
		public void AddField(string fieldName, string value)
		{
			if (m_Data.Length > 0) m_Data.Append('&');
			m_Data.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
		}
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(m_Data.ToString()); } }
		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}
	}
}
