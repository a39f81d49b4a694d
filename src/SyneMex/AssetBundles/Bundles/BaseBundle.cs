/*
 * Represents one download request with its file path, retries, callbacks, reference count and
 * dependencies, which the loader polls through isDone, isError and progress. Send uses a file
 * already on disk or listed as embedded in streaming assets; otherwise it deletes older copies of
 * the same bundle name and starts a web request that writes to the file path. Bundle adds a second
 * stage in DownloadAndLoad mode, reading the finished file with AssetBundle.LoadFromFileAsync,
 * while DownloadLooseAsset only fetches a file. The status getters have side effects: isError
 * deletes the file and resends while retries remain, and Bundle.isDone starts the file load.
 */
using SyneMex.AssetBundles.Utils;
using SyneMex.Utils;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

namespace SyneMex.AssetBundles.Bundles
{
	public class BaseBundle
	{
		/// <summary>
		/// Section and key that Init reads from the runtime config to get the embedded bundle list.
		/// </summary>
		public const string KEY_SECTION = "EmbeddedBundles";
		public const string KEY_NAME = "List";

		protected string _bundleName;
		protected string _uri;
		/// <summary>
		/// Set by Abort; stops retries and error reporting, and cancels a request sent afterwards.
		/// </summary>
		protected bool _abort;
		/// <summary>
		/// Resends left; each failure spends one.
		/// </summary>
		protected int _retry;
		protected string _filePath;
		protected byte[] _buffer;
		/// <summary>
		/// True when Send found the file on disk or embedded, in which case no web request exists.
		/// </summary>
		protected bool _isCached;
		protected UnityWebRequest _loader;
		protected bool _started;
		/// <summary>
		/// Once set, isDone is true and progress is 1 regardless of the loader.
		/// </summary>
		protected bool _complete;
		protected Action<AssetBundle> _onComplete;
		protected Action<string> _onError;
		protected AssetBundle _bundle;
		protected int _refCount;
		protected List<BaseBundle> _dependencies;

		// Latency & Stats
		protected DateTime _sentTimestamp;
		protected double _latency;
		protected WebExceptionStatus _webExceptionStatus;

		/// <summary>
		/// Names listed as embedded in streaming assets; null until Init runs, and
		/// GetStreamingAssetsPath needs it for any non-empty name.
		/// </summary>
		private static List<string> embeddedAndroidBundles;

		public BaseBundle(string assetBundleName, string baseUrl, string baseFilePath, int retry, bool canUseLocalBundles, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			string filePath = Path.Combine(baseFilePath, assetBundleName);
			// The name may carry its own version suffix: the regex turns each "~" plus letters,
			// digits and dots into "~*", so "maps~v1.2" gives the pattern "maps~*". baseUrl is
			// joined to the name without a separator.
			init(Regex.Replace(assetBundleName, @"\~[a-zA-Z0-9.]*", "~*"), baseUrl + assetBundleName, filePath, retry, onComplete, onError);
		}

		public BaseBundle(string assetBundleName, Hash128 hash, string baseUrl, string baseFilePath, int retry, bool canUseLocalBundles, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			// With hash h, name "ui" becomes URL baseUrl + "ui~h", file "ui~h" under baseFilePath,
			// and pattern "ui~*" for clearing older versions in Send.
			string url = string.Format("{0}{1}~{2}", baseUrl, assetBundleName, hash);
			string filePath = Path.Combine(baseFilePath, string.Format("{0}~{1}", assetBundleName, hash));
			init(string.Format("{0}~*", assetBundleName), url, filePath, retry, onComplete, onError);
		}

		/// <summary>
		/// Reads a comma-separated list from the runtime config; entries are stored as written,
		/// without trimming, and must match file names exactly, including the hash suffix.
		/// </summary>
		public static void Init()
		{
			Debug.Log(".:: Using ANDROID_STREAMING_ASSETS ::.");
			embeddedAndroidBundles = new List<string>();
			string bundleList = INIParser.ReadValueFromResources(CYNOVIA.Global.RUNTIME_CONFIG_RESOURCE_PATH, KEY_SECTION, KEY_NAME, string.Empty);
			if (!string.IsNullOrEmpty(bundleList))
			{
				string[] array = bundleList.Split(',');
				foreach (string bundleName in array)
				{
					embeddedAndroidBundles.Add(bundleName);
				}
			}
		}

		public static string GetStreamingAssetsPath(string filename)
		{
			if (!string.IsNullOrEmpty(filename))
			{
				// The returned path adds ".bytes" to the name, but the lookup uses the name
				// without it.
				string path = string.Format("{0}{1}{2}.bytes", Application.streamingAssetsPath, Path.DirectorySeparatorChar, filename);
				if (embeddedAndroidBundles.Contains(filename))
				{
					return path;
				}
			}
			return null;
		}

		#region Props
		public virtual AssetBundle assetBundle
		{
			get { return _bundle; }
		}

		public virtual bool isDone
		{
			// A cached file counts as done once sent; a download needs its web request done; in
			// both cases every dependency must be done too.
			get { return _complete || ((_started && (_isCached || _loader.isDone)) && isDependenciesDone); }
		}

		public virtual float progress
		{
			get
			{
				// The bundle's own part is 0 before Send, 1 for a cached file, and otherwise the
				// download progress. It is averaged with dependency progress, which counts as 1
				// when there are none, so 0.5 with no dependencies gives 0.75.
				float ourProgress = (_started) ? (_loader != null) ? _loader.downloadProgress : 1 : 0;
				return _complete ? 1 : ((ourProgress + dependenciesProgress) / 2);
			}
		}

		public virtual bool isError
		{
			get
			{
				// Only meaningful after Send, since a non-cached bundle reads _loader here.
				bool valid = false;
				// On a transport failure, the partial file is deleted and the request resent;
				// valid becomes true only when no retry is left.
				if (!_isCached && _loader.isError)
				{
					File.Delete(_filePath);
					if (!Retry())
					{
						valid = true;
						InvokeError(_loader.error);
					}
				}

				// A finished request with an HTTP error status is handled the same way.
				if (!_isCached && _loader.isDone && HttpStatusCodeUtil.IsErrorStatusCode(_loader.responseCode))
				{
					File.Delete(_filePath);
					if (!Retry())
					{
						valid = true;
						InvokeError(HttpStatusCodeUtil.GetStatusCodeDescription(_loader.responseCode));
					}
				}

				return valid;
			}
		}

		public int dependencyCount
		{
			get { return _dependencies.Count; }
		}

		public bool isDependenciesDone
		{
			get
			{
				bool done = true;
				foreach (BaseBundle bundle in _dependencies)
				{
					if (!bundle.isDone)
					{
						done = false;
						break;
					}
				}

				return done;
			}
		}

		/// <summary>
		/// Mean progress of the dependencies; 1 when there are none.
		/// </summary>
		public float dependenciesProgress
		{
			get
			{
				float progress = 1f;
				if (_dependencies.Count > 0)
				{
					progress = 0;
					foreach (BaseBundle bundle in _dependencies)
					{
						progress += bundle.progress;
					}
					progress /= _dependencies.Count;
				}

				return progress;
			}
		}

		public virtual int refCount
		{
			get { return _refCount; }
			set { _refCount = value; }
		}

		public bool IsCached
		{
			get { return _isCached; }
		}

		public string Uri
		{
			get { return _uri; }
		}

		public double Latency
		{
			get { return _latency; }
		}

		public ulong DownloadedBytes
		{
			get { return _loader.downloadedBytes; }
		}

		public ulong UploadedBytes
		{
			get { return _loader.uploadedBytes; }
		}

		public long ResponseCode
		{
			get { return _loader.responseCode; }
		}

		public WebExceptionStatus WebExceptionStatus
		{
			get { return _webExceptionStatus; }
		}
		#endregion

		#region Callbacks & Dependencies
		public void AddOnComplete(Action<AssetBundle> callback)
		{
			// Callbacks added by later requests for the same bundle chain onto the existing
			// delegate.
			if (_onComplete != null)
			{
				_onComplete += callback;
			}
			else
			{
				_onComplete = callback;
			}
		}

		public void AddOnError(Action<string> callback)
		{
			if (_onError != null)
			{
				_onError += callback;
			}
			else
			{
				_onError = callback;
			}
		}

		public void AddDependency(BaseBundle dependency)
		{
			_dependencies.Add(dependency);
		}

		public void OnDependentError(string errorMessage)
		{
			InvokeError(errorMessage);
		}
		#endregion

		#region IDisposable implementation
		/// <summary>
		/// Frees the download buffer and request and clears both callbacks, so nothing fires after
		/// the loader has handed the result over.
		/// </summary>
		public virtual void DisposeLoader()
		{
			if (!_isCached)
			{
				if (_buffer != null)
				{
					Array.Clear(_buffer, 0, _buffer.Length);
					_buffer = null;
				}

				_loader.Dispose();
				_loader = null;
			}

			_onComplete = null;
			_onError = null;
		}

		public virtual void Dispose()
		{
		}

		public virtual void HandleLoadComplete()
		{
		}
		#endregion

		public virtual void Send()
		{
			// Checks for a usable copy before creating any request: an existing file first, then
			// the embedded list, whose path replaces _filePath.
			_isCached = false;
			if (!File.Exists(_filePath))
			{
				string name = Path.GetFileName(_filePath);
				string assetPath = BaseBundle.GetStreamingAssetsPath(name);
				if (assetPath != null)
				{
					_filePath = assetPath;
					_isCached = true;
				}
			}
			else
			{
				_isCached = true;
			}

			if (!_isCached)
			{
				// Before a fresh download, deletes files in the target directory that match the
				// bundle's "~*" pattern, such as older "ui~" copies.
				if (_bundleName.EndsWith("*"))
				{
					string[] existingFiles = Directory.GetFiles(Path.GetDirectoryName(_filePath), Path.GetFileName(_bundleName));
					string filterName = Path.GetFileName(_bundleName.Substring(0, _bundleName.Length - 1));
					foreach (string fileName in existingFiles)
					{
						if (Path.GetFileName(fileName).StartsWith(filterName))
						{
							File.Delete(fileName);
						}
					}
				}

				_buffer = new byte[65536];

				_loader = new UnityWebRequest(_uri);
				_loader.downloadHandler = new DownloadHandlerBundle(_filePath, _buffer, true);
				_isCached = false;
				// An Abort that arrived before Send still cancels the new request.
				if (_abort)
				{
					_loader.Abort();
				}

				// Stats
				_sentTimestamp = System.DateTime.Now;
				Debug.LogFormat("Starting download of {0}", _uri.Substring(_uri.LastIndexOf('/') + 1));
				_loader.Send();
			}
			_started = true;
		}

		/// <summary>
		/// Marks the bundle aborted and, if a request exists, cancels it and deletes its partial
		/// file; before Send, only the flag is set.
		/// </summary>
		public void Abort()
		{
			_abort = true;

			if (_loader != null)
			{
				_loader.Abort();
				File.Delete(_filePath);
			}
		}

		protected void init(string bundleName, string url, string filePath, int retry, Action<AssetBundle> onComplete, Action<string> onError)
		{
			_bundleName = bundleName;
			_uri = url;
			_filePath = filePath;
			_retry = retry;
			_onComplete = onComplete;
			_onError = onError;
			_refCount = 0;
			_dependencies = new List<BaseBundle>();
		}

		/// <summary>
		/// With retry 2, a bundle is sent at most three times; nothing is resent after Abort.
		/// </summary>
		protected virtual bool Retry()
		{
			bool retry = false;
			if (!_abort && _retry > 0)
			{
				_retry--;
				if (_loader != null)
				{
					_loader.Dispose();
				}

				Send();
				retry = true;
			}
			return retry;
		}

		/// <summary>
		/// Records latency since the last send and an UnknownError status before logging and
		/// calling onError; aborted bundles report nothing.
		/// </summary>
		protected virtual void InvokeError(string message)
		{
			if (!_abort)
			{   // Stats
				DateTime now = System.DateTime.Now;
				TimeSpan span = now - _sentTimestamp;
				_latency = span.TotalMilliseconds;
				_webExceptionStatus = WebExceptionStatus.UnknownError;

				string msg = string.Format("BaseBundle Error: URI: {0} Reason: {1}", _uri, message);
				Debug.LogError(msg);

				if (_onError != null && _onError.GetInvocationList().Length > 0)
				{
					_onError(msg);
				}
			}
		}

	}	// End of Class: BaseBundle

	/// <summary>
	/// In DownloadAndLoad mode, the default, the downloaded file is loaded into memory; in Download
	/// mode the bundle stops once the file is on disk.
	/// </summary>
	public class Bundle : BaseBundle
	{
		public enum Mode
		{
			Download,
			DownloadAndLoad
		}

		protected AssetBundleCreateRequest _createRequest;
		protected Mode _mode = Mode.DownloadAndLoad;

		public Bundle(string assetBundleName, string baseUrl, string baseFilePath, int retry, bool canUseLocalBundles, Action<AssetBundle> onComplete = null, Action<string> onError = null) :
			base(assetBundleName, baseUrl, baseFilePath, retry, canUseLocalBundles, onComplete, onError)
		{
		}

		public Bundle(string assetBundleName, Hash128 hash, string baseUrl, string baseFilePath, int retry, bool canUseLocalBundles, Action<AssetBundle> onComplete = null, Action<string> onError = null) :
			base(assetBundleName, hash, baseUrl, baseFilePath, retry, canUseLocalBundles, onComplete, onError)
		{
		}

		#region Props
		public override bool isDone
		{
			get
			{
				if (_complete) { return true; }

				// Starts the file load once, when the download and dependencies are done, and
				// records latency and success at that moment.
				if (_mode == Mode.DownloadAndLoad)
				{
					if (base.isDone && _createRequest == null)
					{
						_latency = (System.DateTime.Now - _sentTimestamp).TotalMilliseconds;
						_webExceptionStatus = WebExceptionStatus.Success;

						_createRequest = AssetBundle.LoadFromFileAsync(_filePath);
					}

					return _createRequest != null && _createRequest.isDone;
				}
				else
				{
					// Download mode latches _complete, so later checks don't depend on the loader.
					if (base.isDone)
					{
						_complete = true;
					}
					return _complete;
				}
			}
		}

		public override float progress
		{
			get
			{
				// Averages download progress with file-load progress, so a finished download with
				// the load at 0.4 gives 0.7.
				float serverProgress = (_createRequest != null) ? _createRequest.progress : 0;
				return _complete ? 1 : ((base.progress + serverProgress) / 2);
			}
		}

		public override bool isError
		{
			get
			{
				bool valid = base.isError;

				// A file load that produced no AssetBundle deletes the file and clears the load
				// request, so the next isDone starts a new load after Retry resends the download.
				if (_createRequest != null && _createRequest.isDone && _createRequest.assetBundle == null)
				{
					File.Delete(_filePath);

					_createRequest = null;
					if (!Retry())
					{
						valid = true;
						InvokeError("Failed to load asset bundle from file.");
					}
				}

				return valid;
			}
		}
		#endregion

		public void SetMode(Mode val)
		{
			_mode = val;
		}

		public Mode GetMode()
		{
			return _mode;
		}

		#region IDisposable implementation
		public override void DisposeLoader()
		{
			base.DisposeLoader();
			_createRequest = null;
		}

		/// <summary>
		/// Takes the loaded AssetBundle, which is null in Download mode, runs onComplete, and marks
		/// the bundle complete so isDone stays true after DisposeLoader clears the load request.
		/// </summary>
		public override void HandleLoadComplete()
		{
			if (_createRequest != null)
			{
				_bundle = _createRequest.assetBundle;
			}

			if (_onComplete != null && _onComplete.GetInvocationList().Length > 0)
			{
				_onComplete(_bundle);
			}

			_complete = true;
		}

		public override void Dispose()
		{
			if (_bundle != null)
			{
				// Unload(false) frees the bundle but leaves objects already loaded from it alive.
				_bundle.Unload(false);
				_bundle = null;
			}
		}
		#endregion
	}   // End of Class: Bundle

	/// <summary>
	/// Fetches a file only; assetBundle always reads null, so onComplete receives null and the
	/// loader never stores it.
	/// </summary>
	public class DownloadLooseAsset : BaseBundle
	{
		public DownloadLooseAsset(string assetBundleName, string baseUrl, string baseFilePath, int retry, bool canUseLocalBundles, Action<AssetBundle> onComplete = null, Action<string> onError = null) :
			base(assetBundleName, baseUrl, baseFilePath, retry, canUseLocalBundles, onComplete, onError)
		{
		}

		public DownloadLooseAsset(string assetBundleName, Hash128 hash, string baseUrl, string baseFilePath, int retry, bool canUseLocalBundles, Action<AssetBundle> onComplete = null, Action<string> onError = null) :
			base(assetBundleName, hash, baseUrl, baseFilePath, retry, canUseLocalBundles, onComplete, onError)
		{
		}

		#region Props
		public override AssetBundle assetBundle
		{
			get { return null; }
		}

		public override void HandleLoadComplete()
		{
			// Latency and success are recorded here because there is no file-load stage to do it.
			_latency = (System.DateTime.Now - _sentTimestamp).TotalMilliseconds;
			_webExceptionStatus = WebExceptionStatus.Success;

			if (_onComplete != null && _onComplete.GetInvocationList().Length > 0)
			{
				_onComplete(null);
			}

			_complete = true;
		}
		#endregion

		#region IDisposable implementation
		public override void Dispose()
		{
		}
		#endregion

	}	// End of Class: DownloadLooseAsset

}	// End of Namespace: SyneMex.AssetBundles.Bundles
