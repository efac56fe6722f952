// Stand-in for Unity's web access: WWW, WWWForm and UnityEngine.Networking.UnityWebRequest over one shared HttpClient; local paths read at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	internal static class Web {
		static HttpClient s_Client;
		/// <summary>
		/// Requests time out after 30 seconds here, while Unity's WWW and UnityWebRequest have no
		/// timeout unless one is set.
		/// </summary>
		internal static HttpClient client => s_Client ??= new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		internal static void ResetClient() { s_Client?.Dispose(); s_Client = null; }

		internal static bool IsLocal(string url) => url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || !url.Contains("://");
		internal static string LocalPath(string url) => url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(7)) : url;

		internal static HttpRequestMessage Request(string method, string url, byte[] body, IDictionary<string, string> headers, string contentType) {
			HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(method), url);
			if (body != null) {
				req.Content = new ByteArrayContent(body);
				if (contentType != null) req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
			}
			if (headers != null)
				foreach (KeyValuePair<string, string> h in headers) {
					if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) {
						req.Content ??= new ByteArrayContent(Array.Empty<byte>());
						req.Content.Headers.Remove(h.Key);
						req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					} else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			return req;
		}

		internal static string Escape(string s, bool spaceAsPlus) {
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s ?? "")) {
				if ((b >= 'a' && b <= 'z') || (b >= 'A' && b <= 'Z') || (b >= '0' && b <= '9') || b == '-' || b == '_' || b == '.') sb.Append((char)b);
				else if (b == ' ' && spaceAsPlus) sb.Append('+');
				else sb.Append('%').Append(b.ToString("X2"));
			}
			return sb.ToString();
		}
	}

	public class WWW : IAsyncDone, IDisposable {
		volatile bool m_Done;
		byte[] m_Bytes = Array.Empty<byte>();
		string m_Error;
		Dictionary<string, string> m_Headers = new Dictionary<string, string>();
		public string url { get; }

		public WWW(string url) : this(url, null, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers, "application/x-www-form-urlencoded") { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, "application/x-www-form-urlencoded") { }

		WWW(string url, byte[] postData, Dictionary<string, string> headers, string contentType) {
			this.url = url;
			// A local path is read at once, so isDone is already true when the constructor
			// returns; Unity's WWW loads files asynchronously.
			if (Web.IsLocal(url)) {
				string path = Web.LocalPath(url);
				try { m_Bytes = File.ReadAllBytes(path); }
				catch (Exception) { m_Error = "Couldn't open file " + path; }
				m_Done = true;
				return;
			}
			HttpRequestMessage req = Web.Request(postData != null ? "POST" : "GET", url, postData, headers, contentType);
			HttpClient client = Web.client;
			Host.TrackRequest(Task.Run(async () => {
				try {
					using HttpResponseMessage resp = await client.SendAsync(req);
					Dictionary<string, string> h = new Dictionary<string, string>();
					foreach (var p in resp.Headers) h[p.Key.ToUpperInvariant()] = string.Join(", ", p.Value);
					foreach (var p in resp.Content.Headers) h[p.Key.ToUpperInvariant()] = string.Join(", ", p.Value);
					h["STATUS"] = "HTTP/" + resp.Version.Major + "." + resp.Version.Minor + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
					m_Bytes = await resp.Content.ReadAsByteArrayAsync();
					m_Headers = h;
					if (!resp.IsSuccessStatusCode) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				} catch (Exception e) {
					m_Error = e.InnerException?.Message ?? e.Message;
				}
				m_Done = true;
			}));
		}

		public bool isDone => m_Done;
		/// <summary>
		/// Progress jumps from 0 to 1 here, while Unity reports partial progress during a download.
		/// </summary>
		public float progress => m_Done ? 1 : 0;
		public string error => m_Done ? m_Error : null;
		public byte[] bytes => m_Done ? m_Bytes : Array.Empty<byte>();
		public string text => m_Done ? new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true).ReadToEnd() : "";
		public Dictionary<string, string> responseHeaders => m_Done ? m_Headers : new Dictionary<string, string>();
		public static string EscapeURL(string s) => Web.Escape(s, true);
		public void Dispose() { }
	}

	public class WWWForm {
		readonly StringBuilder m_Data = new StringBuilder();
		public void AddField(string fieldName, string value) {
			if (m_Data.Length > 0) m_Data.Append('&');
			m_Data.Append(Web.Escape(fieldName, true)).Append('=').Append(Web.Escape(value, true));
		}
		public byte[] data => Encoding.UTF8.GetBytes(m_Data.ToString());
		public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
	}

	public class AsyncOperation : YieldInstruction, IAsyncDone {
		internal volatile bool m_Done;
		public bool isDone => m_Done;
		public float progress => m_Done ? 1 : 0;
	}
}

namespace UnityEngine.Networking {
	public class DownloadHandler {
		internal byte[] m_Data = Array.Empty<byte>();
		public byte[] data => m_Data;
		public string text => new StreamReader(new MemoryStream(m_Data), Encoding.UTF8, true).ReadToEnd();
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation {
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable {
		readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
		byte[] m_Body;
		public string url { get; set; }
		public string method { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }
		public DownloadHandler downloadHandler { get; set; }

		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandler() };
		public static UnityWebRequest Put(string uri, string bodyData) => new UnityWebRequest(uri, "PUT") { downloadHandler = new DownloadHandler(), m_Body = Encoding.UTF8.GetBytes(bodyData ?? "") };
		public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");

		public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }

		/// <summary>
		/// A second call sends the request again here; Unity throws InvalidOperationException for a
		/// request that was already sent.
		/// </summary>
		public UnityWebRequestAsyncOperation SendWebRequest() {
			UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation { webRequest = this };
			HttpRequestMessage req = Web.Request(method, url, m_Body, m_Headers, m_Body != null ? "application/octet-stream" : null);
			HttpClient client = Web.client;
			Host.TrackRequest(Task.Run(async () => {
				try {
					using HttpResponseMessage resp = await client.SendAsync(req);
					byte[] data = await resp.Content.ReadAsByteArrayAsync();
					if (downloadHandler != null) downloadHandler.m_Data = data;
					responseCode = (int)resp.StatusCode;
					if (!resp.IsSuccessStatusCode) error = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
				} catch (Exception e) {
					responseCode = 0;
					error = e.InnerException?.Message ?? e.Message;
				}
				isDone = true;
				op.m_Done = true;
			}));
			return op;
		}

		public void Dispose() { }
	}
}
