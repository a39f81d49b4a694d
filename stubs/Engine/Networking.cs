// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest, DownloadHandler, DownloadHandlerBuffer,
// DownloadHandlerScript, DownloadHandlerTexture), WWWForm and WWW (engine stand-in; Unity cannot run here).
// Requests are real HTTP through HttpClient; what arrives is handed to the download handler on the frame loop, never
// from another thread, and a request is done on a later frame. While Application.internetReachability is NotReachable, a
// request fails as a network error without reaching the server, as on a device whose network is down.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		private static readonly HttpClient _client = new HttpClient();

		private readonly ConcurrentQueue<byte[]> _received = new ConcurrentQueue<byte[]>();
		private CancellationTokenSource _cancel;
		private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
		private volatile int _status = -1;
		private long _contentLength = -1;
		private volatile bool _finished;
		private volatile string _failure;
		private bool _aborted;
		private bool _disposed;
		private bool _isDone;

		public UnityWebRequest(string url) : this(url, "GET")
		{
		}

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public bool isDone { get { return _isDone; } }
		public bool isError { get { return error != null; } }
		public string error { get; private set; }
		public long responseCode { get; private set; } = -1;
		public ulong downloadedBytes { get; private set; }
		public ulong uploadedBytes { get; private set; }

		public float downloadProgress
		{
			get { return _isDone ? 1f : _contentLength > 0 ? (float)downloadedBytes / _contentLength : 0f; }
		}

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			return new UnityWebRequest(uri)
			{
				method = "POST",
				downloadHandler = new DownloadHandlerBuffer(),
				uploadHandler = new UploadHandlerRaw(formData.data) { contentType = "application/x-www-form-urlencoded" }
			};
		}

		public static UnityWebRequest GetTexture(string uri)
		{
			return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
		}

		public void SetRequestHeader(string name, string value)
		{
			_headers[name] = value;
		}

		public AsyncOperation Send()
		{
			return SendWebRequest();
		}

		/// <summary>Starts the request; the operation is done on the frame that hands over the last of the answer.</summary>
		public AsyncOperation SendWebRequest()
		{
			// Unless the request was aborted or disposed, each call starts another transfer and
			// frame callback, unlike Unity, which throws InvalidOperationException when a request
			// is sent a second time.
			AsyncOperation operation = new AsyncOperation();
			if (!_aborted && !_disposed)
			{
				_cancel = new CancellationTokenSource();
				Task.Run(() => Transfer(_cancel.Token));
			}
			EngineLoop.AddFrameCallback(() =>
			{
				if (_disposed)
				{
					return true;
				}
				try
				{
					if (!Deliver())
					{
						return false;
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					error = e.Message;
					_isDone = true;
				}
				operation.Complete();
				return true;
			});
			return operation;
		}

		public void Abort()
		{
			if (!_isDone)
			{
				_aborted = true;
				_cancel?.Cancel();
			}
		}

		public void Dispose()
		{
			_disposed = true;
			_cancel?.Cancel();
			downloadHandler?.Dispose();
		}

		/// <summary>On another thread: the HTTP exchange, the answer queued in pieces for the frame loop.</summary>
		private async Task Transfer(CancellationToken cancel)
		{
			try
			{
				if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					throw new HttpRequestException("Cannot resolve destination host");
				}
				using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url))
				{
					byte[] body = uploadHandler?.data;
					if (body != null)
					{
						request.Content = new ByteArrayContent(body);
					}
					foreach (KeyValuePair<string, string> header in _headers)
					{
						if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
						{
							request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
					}
					if (request.Content != null && request.Content.Headers.ContentType == null && uploadHandler.contentType != null)
					{
						request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
					}
					using (HttpResponseMessage response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel))
					{
						Interlocked.Exchange(ref _contentLength, response.Content.Headers.ContentLength ?? -1);
						_status = (int)response.StatusCode;
						using (Stream stream = await response.Content.ReadAsStreamAsync(cancel))
						{
							int size = downloadHandler is DownloadHandlerScript script && script._buffer != null ? script._buffer.Length : 65536;
							byte[] buffer = new byte[size];
							int read;
							while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancel)) > 0)
							{
								byte[] piece = new byte[read];
								Array.Copy(buffer, piece, read);
								_received.Enqueue(piece);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				_failure = e is OperationCanceledException ? "Request aborted" : (e.InnerException ?? e).Message;
			}
			_finished = true;
		}

		/// <summary>On the frame loop: hands what arrived to the download handler; answers whether the request is over.</summary>
		private bool Deliver()
		{
			if (_aborted && !_finished && _cancel != null)
			{
				return false;
			}
			bool finished = _finished;
			if (_status >= 0 && responseCode < 0)
			{
				responseCode = _status;
				long length = Interlocked.Read(ref _contentLength);
				if (length >= 0)
				{
					downloadHandler?.OnContentLength((int)Math.Min(length, int.MaxValue));
				}
			}
			byte[] piece;
			while (_received.TryDequeue(out piece))
			{
				downloadedBytes += (ulong)piece.Length;
				if (downloadHandler != null && !downloadHandler.OnData(piece))
				{
					_aborted = true;
					_cancel.Cancel();
				}
			}
			if (!finished && !_aborted)
			{
				return false;
			}
			if (_aborted)
			{
				error = "Request aborted";
			}
			else if (_failure != null)
			{
				error = _failure;
				responseCode = Math.Max(responseCode, 0);
			}
			else
			{
				// The body is counted only here, all at once and only on success, whereas Unity's
				// uploadedBytes grows while the body is being sent.
				uploadedBytes = (ulong)(uploadHandler?.data?.Length ?? 0);
				downloadHandler?.OnComplete();
			}
			_isDone = true;
			return true;
		}
	}

	public class UploadHandler
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data)
		{
			this.data = data;
		}
	}

	public class DownloadHandler : IDisposable
	{
		public string text { get { return GetText(); } }
		public byte[] data { get { return GetData(); } }

		protected virtual bool ReceiveData(byte[] data, int dataLength)
		{
			return true;
		}

		protected virtual void ReceiveContentLength(int contentLength)
		{
		}

		protected virtual void CompleteContent()
		{
		}

		protected virtual float GetProgress()
		{
			return 0f;
		}

		protected virtual byte[] GetData()
		{
			return null;
		}

		protected virtual string GetText()
		{
			byte[] bytes = GetData();
			// Always decodes as UTF-8, unlike Unity, which takes the encoding from the charset in
			// the response's Content-Type header and falls back to UTF-8.
			return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);
		}

		public virtual void Dispose()
		{
		}

		internal virtual bool OnData(byte[] piece)
		{
			return ReceiveData(piece, piece.Length);
		}

		internal void OnContentLength(int contentLength)
		{
			ReceiveContentLength(contentLength);
		}

		internal void OnComplete()
		{
			CompleteContent();
		}
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
		private readonly MemoryStream _bytes = new MemoryStream();

		protected override bool ReceiveData(byte[] data, int dataLength)
		{
			_bytes.Write(data, 0, dataLength);
			return true;
		}

		protected override byte[] GetData()
		{
			return _bytes.ToArray();
		}
	}

	/// <summary>A handler the code subclasses; with a preallocated buffer, data arrives in that buffer.</summary>
	public class DownloadHandlerScript : DownloadHandler
	{
		internal readonly byte[] _buffer;

		public DownloadHandlerScript()
		{
		}

		public DownloadHandlerScript(byte[] preallocatedBuffer)
		{
			_buffer = preallocatedBuffer;
		}

		internal override bool OnData(byte[] piece)
		{
			if (_buffer == null)
			{
				return ReceiveData(piece, piece.Length);
			}
			Array.Copy(piece, _buffer, piece.Length);
			return ReceiveData(_buffer, piece.Length);
		}
	}

	/// <summary>Keeps the image's bytes; its texture is a blank one of the image's size.</summary>
	public sealed class DownloadHandlerTexture : DownloadHandler
	{
		private readonly MemoryStream _bytes = new MemoryStream();
		private Texture2D _texture;

		public Texture2D texture
		{
			get { return _texture ?? (_texture = Texture2D.FromImageData(_bytes.ToArray())); }
		}

		protected override bool ReceiveData(byte[] data, int dataLength)
		{
			_bytes.Write(data, 0, dataLength);
			return true;
		}

		protected override byte[] GetData()
		{
			return _bytes.ToArray();
		}
	}
}

namespace UnityEngine
{
	/// <summary>Form fields for a POST, sent url-encoded.</summary>
	public class WWWForm
	{
		private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
		}

		public byte[] data
		{
			get { return new System.Net.Http.FormUrlEncodedContent(_fields).ReadAsByteArrayAsync().Result; }
		}
	}

	public class WWW
	{
		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		public static string UnEscapeURL(string s)
		{
			return WebUtility.UrlDecode(s);
		}
	}
}
