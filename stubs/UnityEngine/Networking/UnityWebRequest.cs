// Stand-in for UnityEngine.Networking.UnityWebRequest and its handlers (Unity engine): requests are handed on to
// HttpClient (file:// URLs read the file); results and `completed` arrive on the main thread at a frame's end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public partial class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
		readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		UnityWebRequestAsyncOperation m_Operation;

		public UnityWebRequest() { }
		public UnityWebRequest(string url) { this.url = url; }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{ this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

		public string url { get; set; }
		public Uri uri { get => new Uri(url); set => url = value.AbsoluteUri; }
		public string method { get; set; } = kHttpVerbGET;
		// Seconds; 0 waits without limit.
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public bool disposeDownloadHandlerOnDispose { get; set; } = true;
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public Result result { get; private set; }
		public bool isDone => result != Result.InProgress;
		[Obsolete] public bool isNetworkError => result == Result.ConnectionError;
		[Obsolete] public bool isHttpError => result == Result.ProtocolError;
		public ulong downloadedBytes { get; private set; }
		/// <summary>
		/// Stays at 0 until the request completes and then jumps to 1, whereas Unity reports
		/// fractional progress while the body is arriving.
		/// </summary>
		public float downloadProgress => isDone ? 1f : 0f;

		public void SetRequestHeader(string name, string value) => m_Headers[name] = value;

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
			m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
			if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
			Task.Run(Fetch);
			return m_Operation;
		}

		async Task Fetch()
		{
			long code = 0; byte[] body = null; string err = null; var res = Result.Success;
			try
			{
				var u = new Uri(url);
				if (u.IsFile) { body = File.ReadAllBytes(u.LocalPath); code = 200; }
				else
				{
					using var msg = new HttpRequestMessage(new HttpMethod(method), u);
					// The upload handler's contentType is never sent here, while Unity uses it as
					// the Content-Type header when the request sets none.
					if (uploadHandler?.data != null) msg.Content = new ByteArrayContent(uploadHandler.data);
					foreach (var h in m_Headers)
						if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
					using var resp = await s_Client.SendAsync(msg, m_Cancel.Token);
					code = (long)resp.StatusCode;
					body = await resp.Content.ReadAsByteArrayAsync(m_Cancel.Token);
					if (code >= 400) { res = Result.ProtocolError; err = $"HTTP/1.1 {code} {resp.ReasonPhrase}"; }
				}
			}
			catch (Exception e)
			{
				res = Result.ConnectionError;
				err = m_Aborted ? "Request aborted" : m_Cancel.IsCancellationRequested ? "Request timeout" : e is FileNotFoundException || e is DirectoryNotFoundException ? "Cannot connect to destination host" : e.Message;
			}
			FramePump.Post(() =>
			{
				responseCode = code; error = err; downloadedBytes = (ulong)(body?.Length ?? 0);
				if (res == Result.Success && downloadHandler != null && !downloadHandler.Receive(body ?? Array.Empty<byte>(), out var dataError))
				{ res = Result.DataProcessingError; error = dataError; }
				else if (downloadHandler != null && res == Result.ProtocolError) downloadHandler.m_Data = body;
				result = res;
				m_Operation.Complete();
			});
		}

		bool m_Aborted;
		public void Abort() { if (isDone) return; m_Aborted = true; m_Cancel.Cancel(); }

		public void Dispose()
		{
			if (!isDone && m_Operation != null) Abort();
			if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
			uploadHandler?.Dispose();
		}
	}

	public partial class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public partial class DownloadHandler : IDisposable
	{
		internal byte[] m_Data;
		public byte[] data => m_Data;
		public string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);
		public bool isDone { get; private set; }
		// Takes the response body; false (with an error) when the content can't be turned into the handler's result.
		internal virtual bool Receive(byte[] body, out string error) { m_Data = body; isDone = true; error = null; return true; }
		public virtual void Dispose() { }
		internal static T Checked<T>(UnityWebRequest www) where T : DownloadHandler =>
			www.downloadHandler as T ?? throw new InvalidCastException($"The request's download handler is not a {typeof(T).Name}");
	}

	public sealed partial class DownloadHandlerBuffer : DownloadHandler
	{
		public static string GetContent(UnityWebRequest www) => Checked<DownloadHandlerBuffer>(www).text;
	}

	public sealed partial class DownloadHandlerTexture : DownloadHandler
	{
		public DownloadHandlerTexture() { }
		/// <summary>
		/// The readable flag is ignored in this stub; in Unity it decides whether the downloaded
		/// texture keeps a CPU-readable copy.
		/// </summary>
		public DownloadHandlerTexture(bool readable) { }
		public Texture2D texture { get; private set; }
		internal override bool Receive(byte[] body, out string error)
		{
			base.Receive(body, out error);
			var t = new Texture2D(2, 2);
			if (!t.LoadImage(body)) { error = "Failed to decode image data"; return false; }
			texture = t;
			return true;
		}
		public static Texture2D GetContent(UnityWebRequest www) => Checked<DownloadHandlerTexture>(www).texture;
	}

	public sealed partial class DownloadHandlerAudioClip : DownloadHandler
	{
		readonly string m_Url; readonly AudioType m_Type;
		public DownloadHandlerAudioClip(string url, AudioType audioType) { m_Url = url; m_Type = audioType; }
		public DownloadHandlerAudioClip(Uri uri, AudioType audioType) : this(uri.AbsoluteUri, audioType) { }
		public AudioClip audioClip { get; private set; }
		// No decoding: the clip is named after the file and holds no samples.
		internal override bool Receive(byte[] body, out string error)
		{
			base.Receive(body, out error);
			audioClip = AudioClip.Create(Path.GetFileNameWithoutExtension(new Uri(m_Url).AbsolutePath), 0, 1, 44100, false);
			return true;
		}
		public static AudioClip GetContent(UnityWebRequest www) => Checked<DownloadHandlerAudioClip>(www).audioClip;
	}

	public sealed partial class DownloadHandlerAssetBundle : DownloadHandler
	{
		readonly string m_Name;
		/// <summary>
		/// The crc argument is ignored, so no checksum is checked; Unity fails the load when a
		/// nonzero CRC does not match the bundle.
		/// </summary>
		public DownloadHandlerAssetBundle(string url, uint crc) { m_Name = Path.GetFileName(new Uri(url).AbsolutePath); }
		/// <summary>
		/// The version and hash arguments of these overloads are ignored, so nothing is cached;
		/// Unity uses them to cache downloaded bundles.
		/// </summary>
		public DownloadHandlerAssetBundle(string url, uint version, uint crc) : this(url, crc) { }
		public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) : this(url, crc) { }
		public DownloadHandlerAssetBundle(string url, string name, Hash128 hash, uint crc) : this(url, crc) { m_Name = name; }
		public AssetBundle assetBundle { get; private set; }
		internal override bool Receive(byte[] body, out string error)
		{
			base.Receive(body, out error);
			assetBundle = AssetBundle.FromData(m_Name, body, out error);
			return assetBundle != null;
		}
		public static AssetBundle GetContent(UnityWebRequest www) => Checked<DownloadHandlerAssetBundle>(www).assetBundle;
	}

	public partial class UploadHandler : IDisposable
	{
		internal byte[] m_Data;
		public byte[] data => m_Data;
		public string contentType { get; set; }
		public virtual void Dispose() { }
	}
	public sealed partial class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { m_Data = data; }
	}

	public static partial class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
		public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
	}

	public static partial class UnityWebRequestMultimedia
	{
		public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
			new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
	}

	public static partial class UnityWebRequestAssetBundle
	{
		public static UnityWebRequest GetAssetBundle(string uri, uint crc = 0) =>
			new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
	}
}
