/*
 * Queues, throttles and tracks asset bundle downloads by name, with reference counts shared
 * between callers. LoadManifest must come first, because LoadAssetBundle and DownloadAssetBundle
 * read bundle hashes and dependency lists from the manifest that OnManifestLoaded stores, and
 * DownloadLooseAsset reads the map that OnLooseAssetsMapLoaded stores. Each request waits in
 * _loadingBundlesToAdd. Update, called repeatedly, starts queued bundles into _loadingBundles,
 * then moves finished ones into _assetBundles and fires their callbacks. UnloadAssetBundle walks
 * the same dependency list as loading, lowering each count and disposing a bundle once its count
 * reaches zero.
 */
using SyneMex.AssetBundles.Bundles;

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SyneMex.AssetBundles
{
	public class AssetBundleLoader
	{
		/// <summary>
		/// When true, CheckUnloadAssetBundle stays silent for names it does not find.
		/// </summary>
		public static bool _suppressUnloadWarnings;
		/// <summary>
		/// Compared with the size of _loadingBundles in Update; while that many are in flight, no
		/// queued bundle is started.
		/// </summary>
		public static uint MAX_CONCURRENT_DOWNLOADS = 3;

		protected const string MANIFEST_ASSET_NAME = "AssetBundleManifest";

		protected string _baseUrl;
		protected string _baseFilePath;
		protected AssetBundleManifest _assetBundleManifest;
		/// <summary>
		/// Maps a loose asset name to the name used for its download and file path; filled by
		/// OnLooseAssetsMapLoaded.
		/// </summary>
		protected Dictionary<string, string> _looseAssetsMap;

		/// <summary>
		/// Requests created but not yet sent; Update moves them to _loadingBundles, and
		/// CheckUpdateDownloadInProgress searches both maps before anything new is added.
		/// </summary>
		protected Dictionary<string, BaseBundle> _loadingBundlesToAdd = new Dictionary<string, BaseBundle>();
		protected Dictionary<string, BaseBundle> _loadingBundles = new Dictionary<string, BaseBundle>();
		/// <summary>
		/// Keys to drop from _loadingBundles, collected during the Update loop because a Dictionary
		/// can't be changed while it is enumerated.
		/// </summary>
		protected List<string> _loadingBundlesToRemove = new List<string>();
		/// <summary>
		/// Finished bundles kept for reuse; finished loose assets are never stored here.
		/// </summary>
		protected Dictionary<string, BaseBundle> _assetBundles = new Dictionary<string, BaseBundle>();

		private Action<BaseBundle> _onRequestCompleteEvent;
		/// <summary>
		/// Most recently started bundle; Update waits on its progress before starting another.
		/// </summary>
		private BaseBundle _lastBundle;

		public AssetBundleLoader()
		{
		}

		public void Initialize(string baseUrl, string baseFilePath)
		{
			_baseUrl = baseUrl;
			_baseFilePath = baseFilePath;
		}

		public virtual BaseBundle LoadManifest(string manifestName, int retry = 0, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			Debug.LogFormat("Loading AssetBundleManifest: {0}", manifestName);

			BaseBundle bundle = null;

			if (string.IsNullOrEmpty(manifestName))
			{
				Debug.LogError("Error: Manifest name is null or empty.");
				return bundle;
			}

			// A true result means the override handled the request, so no bundle is created and
			// null is returned.
			if (EditorCheckLoadManifest(ref manifestName, onComplete))
			{
				return bundle;
			}

			// If the manifest is already queued or in flight, this only attaches the callbacks and
			// adds a reference; otherwise a new request is queued.
			if (!CheckUpdateDownloadInProgress(manifestName, out bundle, onComplete, onError))
			{
				// OnManifestLoaded and OnLooseAssetsMapLoaded are handed to the ManifestBundle as
				// the routes by which the manifest and loose-asset map reach this loader.
				bundle = new ManifestBundle(manifestName, _baseUrl, _baseFilePath, retry, CanUseLocalBundles(), OnManifestLoaded, onError);
				(bundle as ManifestBundle).AddLoadedLooseAssetsMapCallback(OnLooseAssetsMapLoaded);
				bundle.AddOnComplete(onComplete);
				bundle.refCount++;
				_loadingBundlesToAdd.Add(manifestName, bundle);
			}

			return bundle;
		}

		public virtual BaseBundle LoadAssetBundle(string assetBundleName, int retry = 0, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			BaseBundle bundle = null;

			if (EditorCheckLoadBundle(onComplete))
			{
				return bundle;
			}

			// Hashes and dependencies come from the manifest, so without it nothing can be
			// requested; onError is told and null is returned.
			if (_assetBundleManifest == null)
			{
				string message = "Manifest has not been loaded yet. Call LoadManifest before loading a bundle";
				Debug.LogError(message);
				onError?.Invoke(message);

				return bundle;
			}

			// The requested bundle is handled first so its callbacks are attached; dependencies
			// are requested without callbacks.
			bundle = CheckLoadAssetBundle(assetBundleName, retry, onComplete, onError);

			// Each dependency gains a reference here and loses one in UnloadAssetBundle, which
			// walks the same list; attaching them also makes the requested bundle wait for them,
			// since isDone checks dependencies.
			string[] dependencies = _assetBundleManifest.GetAllDependencies(assetBundleName);
			foreach (string dependency in dependencies)
			{
				bundle.AddDependency(CheckLoadAssetBundle(dependency, retry));
			}

			return bundle;
		}

		/// <summary>
		/// Returns the bundle for a name after taking one reference on it, in one of three ways: a
		/// loaded bundle is returned and onComplete runs at once, a queued or in-flight one gets
		/// the callbacks attached, or a new Bundle is queued with the manifest hash.
		/// </summary>
		private BaseBundle CheckLoadAssetBundle(string assetBundleName, int retry = 0, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			BaseBundle bundle = null;
			if (_assetBundles.ContainsKey(assetBundleName))
			{
				bundle = _assetBundles[assetBundleName];
				bundle.refCount++;
				onComplete?.Invoke(bundle.assetBundle);
				return bundle;
			}

			if (!CheckUpdateDownloadInProgress(assetBundleName, out bundle, onComplete, onError))
			{
				Hash128 hash = _assetBundleManifest.GetAssetBundleHash(assetBundleName);
				// A new Bundle starts in DownloadAndLoad mode by default, so it is read into
				// memory after downloading.
				bundle = new Bundle(assetBundleName, hash, _baseUrl, _baseFilePath, retry, CanUseLocalBundles(), onComplete, onError);
				bundle.refCount++;

				_loadingBundlesToAdd.Add(assetBundleName, bundle);
			}
			else if (bundle is Bundle)
			{
				// Convert 'DownloadOnly' to 'DownloadAndLoad' so it will get loaded into memory when finished.
				Bundle bundleImpl = (Bundle)bundle;
				if (bundleImpl.GetMode() != Bundle.Mode.DownloadAndLoad)
				{
					Debug.LogFormat("LoadAssetBundle: Converted DownloadOnly to DownloadAndLoad {0}", assetBundleName);
					bundleImpl.SetMode(Bundle.Mode.DownloadAndLoad);
				}
			}

			return bundle;
		}

		/// <summary>
		/// Works like LoadAssetBundle, except that bundles queued here are only written to disk and
		/// take no reference.
		/// </summary>
		public virtual BaseBundle DownloadAssetBundle(string assetBundleName, int retry = 0, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			BaseBundle bundle = null;

			if (EditorCheckDownloadBundle(onComplete))
			{
				return bundle;
			}

			if (_assetBundleManifest == null)
			{
				string message = "Manifest has not been loaded yet. Call LoadManifest before loading a bundle";
				Debug.LogError(message);
				onError?.Invoke(message);

				return bundle;
			}

			bundle = CheckDownloadAssetBundle(assetBundleName, retry, onComplete, onError);

			string[] dependencies = _assetBundleManifest.GetAllDependencies(assetBundleName);
			foreach (string dependency in dependencies)
			{
				bundle.AddDependency(CheckDownloadAssetBundle(dependency, retry));
			}

			return bundle;
		}

		/// <summary>
		/// Unlike CheckLoadAssetBundle, this takes no reference, either on a loaded bundle or,
		/// through downloadOnly, on one already in progress, and it leaves an in-progress bundle's
		/// mode as it is.
		/// </summary>
		private BaseBundle CheckDownloadAssetBundle(string assetBundleName, int retry = 0, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			BaseBundle bundle = null;
			if (_assetBundles.ContainsKey(assetBundleName))
			{
				bundle = _assetBundles[assetBundleName];
				onComplete?.Invoke(bundle.assetBundle);
				return bundle;
			}

			if (!CheckUpdateDownloadInProgress(assetBundleName, out bundle, onComplete, onError, true))
			{
				Hash128 hash = _assetBundleManifest.GetAssetBundleHash(assetBundleName);
				Bundle downloadBundle = new Bundle(assetBundleName, hash, _baseUrl, _baseFilePath, retry, CanUseLocalBundles(), onComplete, onError);
				downloadBundle.SetMode(Bundle.Mode.Download);
				bundle = downloadBundle;

				_loadingBundlesToAdd.Add(assetBundleName, bundle);
			}
			else
			{
				Debug.LogFormat("DownloadAssetBundle: Already downloading {0}", assetBundleName);
			}

			return bundle;
		}

		public virtual BaseBundle DownloadLooseAsset(string assetName, int retry = 0, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			Debug.LogFormat("Downloading Loose Asset: {0}", assetName);

			BaseBundle bundle = null;

			if (EditorCheckDownloadBundle(onComplete))
			{
				return bundle;
			}

			// The loose-asset map arrives with the manifest; an empty or missing map is treated as
			// not loaded.
			if (_looseAssetsMap == null || _looseAssetsMap.Count <= 0)
			{
				string message = "Manifest has not been loaded yet. Call LoadManifest before loading a loose asset";
				Debug.LogError(message);
				onError?.Invoke(message);

				return bundle;
			}

			if (!CheckUpdateDownloadInProgress(assetName, out bundle, onComplete, onError))
			{
				// The map value, not the asset name, becomes the download name, while the queue
				// key stays the asset name; an unknown name throws KeyNotFoundException.
				string hash = _looseAssetsMap[assetName];
				bundle = new DownloadLooseAsset(hash, _baseUrl, _baseFilePath, retry, CanUseLocalBundles(), onComplete, onError);
				bundle.refCount++;

				_loadingBundlesToAdd.Add(assetName, bundle);
			}

			return bundle;
		}

		public bool HasAssetBundle(string assetBundleName)
		{
			return _assetBundles.ContainsKey(assetBundleName);
		}

		public AssetBundle GetAssetBundle(string assetBundleName)
		{
			AssetBundle assetBundle = null;
			// Returns null and logs when the bundle is not among finished ones, including while it
			// is still downloading.
			if (_assetBundles.ContainsKey(assetBundleName))
			{
				assetBundle = _assetBundles[assetBundleName].assetBundle;
			}
			else
			{
				Debug.LogErrorFormat("Asset bundle {0} isn't loaded", assetBundleName);
			}
			return assetBundle;
		}

		public void UnloadAssetBundle(string assetBundleName)
		{
			if (EditorCheckLoadBundle())
			{
				return;
			}

			// Dependencies are released only when the bundle itself was found, so an unknown name
			// leaves them untouched.
			if (CheckUnloadAssetBundle(assetBundleName))
			{
				string[] dependencies = GetDependencies(assetBundleName);
				if (dependencies != null)
				{
					foreach (string dependency in dependencies)
					{
						CheckUnloadAssetBundle(dependency);
					}
				}
			}
		}

		/// <summary>
		/// Releases one reference on a name, searching finished bundles, then queued ones, then
		/// in-flight ones; returns false only if none of them hold it.
		/// </summary>
		private bool CheckUnloadAssetBundle(string assetBundleName)
		{
			if (_assetBundles.ContainsKey(assetBundleName))
			{
				BaseBundle bundle = _assetBundles[assetBundleName];
				bundle.refCount--;
				if (bundle.refCount <= 0)
				{
					_assetBundles.Remove(assetBundleName);
					bundle.Dispose();
				}
				return true;
			}

			if (_loadingBundlesToAdd.ContainsKey(assetBundleName))
			{
				BaseBundle bundle = _loadingBundlesToAdd[assetBundleName];
				bundle.refCount--;
				// A queued bundle at zero references leaves the queue, so it is never sent.
				if (bundle.refCount <= 0)
				{
					bundle.Abort();
					bundle.Dispose();
					_loadingBundlesToAdd.Remove(assetBundleName);
				}
				return true;
			}

			if (_loadingBundles.ContainsKey(assetBundleName))
			{
				BaseBundle bundle = _loadingBundles[assetBundleName];
				bundle.refCount--;
				// It is not removed from _loadingBundles here; this path can run from Update while
				// it enumerates that map, where removing would throw.
				if (bundle.refCount <= 0)
				{
					bundle.Abort();
					bundle.Dispose();
				}
				return true;
			}

			if (!_suppressUnloadWarnings)
			{
				Debug.LogWarningFormat("Tried to unload bundle '{0}' which wasn't loaded", assetBundleName);
			}

			return false;
		}

		/// <summary>
		/// Builds the same "{name}~{hash}" file path that a Bundle downloads to; needs the
		/// manifest.
		/// </summary>
		public string GetAssetBundlePath(string assetBundleName)
		{
			Hash128 hash = _assetBundleManifest.GetAssetBundleHash(assetBundleName);
			return System.IO.Path.Combine(_baseFilePath, string.Format("{0}~{1}", assetBundleName, hash));
		}

		/// <summary>
		/// Prefers a copy listed as embedded in streaming assets and sets embedded to true for it;
		/// BaseBundle.Init must have run so that list exists.
		/// </summary>
		public string GetAssetBundlePathCheckEmbed(string assetBundleName, ref bool embedded)
		{
			Hash128 hash = _assetBundleManifest.GetAssetBundleHash(assetBundleName);
			string fileName = string.Format("{0}~{1}", assetBundleName, hash);

			string filePath = SyneMex.AssetBundles.Bundles.BaseBundle.GetStreamingAssetsPath(fileName);
			if (filePath != null)
			{
				embedded = true;
				return filePath;
			}

			embedded = false;
			return System.IO.Path.Combine(_baseFilePath, fileName);
		}

		public string GetLooseAssetPath(string assetName)
		{
			// Throws KeyNotFoundException for a name missing from the loose-asset map.
			return System.IO.Path.Combine(_baseFilePath, _looseAssetsMap[assetName]);
		}

		/// <summary>
		/// Aborts queued and in-flight requests but keeps them in both maps; Reset clears them
		/// afterwards.
		/// </summary>
		public void AbortAll()
		{
			foreach (KeyValuePair<string, BaseBundle> entry in _loadingBundlesToAdd)
			{
				entry.Value.Abort();
			}
			foreach (KeyValuePair<string, BaseBundle> entry in _loadingBundles)
			{
				entry.Value.Abort();
			}
		}

		public void AddRequestCompleteListener(Action<BaseBundle> listener)
		{
			_onRequestCompleteEvent += listener;
		}

		public void RemoveRequestCompleteListener(Action<BaseBundle> listener)
		{
			_onRequestCompleteEvent -= listener;
		}

		/// <summary>
		/// Drops listeners, aborts and forgets every pending request, then disposes and forgets
		/// every loaded bundle; the manifest and loose-asset map are kept.
		/// </summary>
		public void Reset()
		{
			_onRequestCompleteEvent = null;
			AbortAll();
			_loadingBundlesToAdd.Clear();
			_loadingBundles.Clear();
			_lastBundle = null;

			foreach (KeyValuePair<string, BaseBundle> entry in _assetBundles)
			{
				entry.Value.Dispose();
			}
			_assetBundles.Clear();
		}

		/// <summary>
		/// Must be called repeatedly, for example once per frame; each call starts at most one
		/// queued bundle and then polls all in-flight ones.
		/// </summary>
		public void Update()
		{
			if (_lastBundle != null)
			{
				if (_lastBundle.isError || _lastBundle.isDone)
				{
					_lastBundle = null;
				}
			}
			if (_loadingBundles.Count > 0 || _loadingBundlesToAdd.Count > 0)
			{
				if (_loadingBundlesToAdd.Count > 0 && _loadingBundles.Count < MAX_CONCURRENT_DOWNLOADS)
				{
					// A new request starts only once the previous one has passed 0.1 progress:
					// 0.05 waits, 0.2 lets the next go. Progress mixes the bundle's own progress
					// with that of its dependencies.
					if (_lastBundle == null || _lastBundle.progress > 0.1f)
					{
						string key = string.Empty;
						// Picks the queued bundle with the fewest dependencies, so one with none
						// starts before one with three; on a tie, the first one enumerated wins.
						int smallestCount = 9999;
						foreach (KeyValuePair<string, BaseBundle> item in _loadingBundlesToAdd)
						{
							if (item.Value.dependencyCount < smallestCount)
							{
								key = item.Key;
								smallestCount = item.Value.dependencyCount;
							}
						}

						if (!string.IsNullOrEmpty(key))
						{
							_lastBundle = _loadingBundlesToAdd[key];
							_lastBundle.Send();

							_loadingBundles.Add(key, _lastBundle);
							_loadingBundlesToAdd.Remove(key);
						}
					}
				}

				foreach (KeyValuePair<string, BaseBundle> item in _loadingBundles)
				{
					BaseBundle bundle = item.Value;
					// isError is checked first; reading it may delete a failed file and resend,
					// and it returns true only once retries are spent and the error has been
					// reported.
					if (bundle.isError)
					{
						bundle.DisposeLoader();
						_loadingBundlesToRemove.Add(item.Key);
					}
					else if (bundle.isDone)
					{
						// A completed bundle is kept only if a caller still holds a reference or
						// it was a download-only request, which never took one; otherwise it is
						// just dropped.
						if (bundle.refCount > 0 || (bundle is Bundle && ((Bundle)bundle).GetMode() == Bundle.Mode.Download))
						{
							if (bundle is Bundle)
							{
								// Only Bundle instances are stored, so loose-asset downloads never
								// appear in _assetBundles.
								_assetBundles.Add(item.Key, bundle);
							}

							// HandleLoadComplete stores the loaded AssetBundle and runs
							// onComplete; this must happen before DisposeLoader clears the
							// callbacks.
							bundle.HandleLoadComplete();

							if (_onRequestCompleteEvent != null && _onRequestCompleteEvent.GetInvocationList().Length > 0)
							{
								_onRequestCompleteEvent(bundle);
							}

							bundle.DisposeLoader();

							// A null asset bundle, as with download-only bundles and loose assets,
							// gives its reference back at once; a download-only bundle at refCount
							// 0 drops to -1 and is removed from _assetBundles and disposed.
							if (bundle.assetBundle == null)
							{
								UnloadAssetBundle(item.Key);
							}
						}
						_loadingBundlesToRemove.Add(item.Key);
					}
				}

				if (_loadingBundlesToRemove.Count > 0)
				{
					foreach (var item in _loadingBundlesToRemove)
					{
						_loadingBundles.Remove(item);
					}
					_loadingBundlesToRemove.Clear();
				}
			}
		}

		protected void OnManifestLoaded(AssetBundle assetBundle)
		{
			// Reads the manifest asset by its fixed name; LoadAssetBundle and DownloadAssetBundle
			// refuse to run until this has set the field.
			_assetBundleManifest = assetBundle.LoadAsset<AssetBundleManifest>(MANIFEST_ASSET_NAME);
		}

		protected void OnLooseAssetsMapLoaded(Dictionary<string, string> looseAssetsMap)
		{
			_looseAssetsMap = looseAssetsMap;
		}

		protected string[] GetDependencies(string assetBundleName)
		{
			if (_assetBundleManifest == null)
			{
				Debug.LogError("Manifest has not been loaded yet. Call LoadManifest before loading dependencies");
				return null;
			}

			return _assetBundleManifest.GetAllDependencies(assetBundleName);
		}

		/// <summary>
		/// Looks for a name among queued, then in-flight requests. When found, it attaches the
		/// given callbacks, adds a reference unless downloadOnly is set, and returns true with the
		/// bundle in the out parameter.
		/// </summary>
		protected bool CheckUpdateDownloadInProgress(string assetBundleName, out BaseBundle bundle, Action<AssetBundle> onComplete = null, Action<string> onError = null, bool downloadOnly = false)
		{
			bundle = null;
			if (_loadingBundlesToAdd.ContainsKey(assetBundleName))
			{
				bundle = _loadingBundlesToAdd[assetBundleName];
			}
			else if (_loadingBundles.ContainsKey(assetBundleName))
			{
				bundle = _loadingBundles[assetBundleName];
			}

			if (bundle != null)
			{
				if (onComplete != null)
				{
					bundle.AddOnComplete(onComplete);
				}
				if (onError != null)
				{
					bundle.AddOnError(onError);
				}
				if (!downloadOnly)
				{
					bundle.refCount++;
				}
				return true;
			}

			return false;
		}

		// Region - Methods that are overridden in 'AssetBundleLoaderEditor'
		protected virtual bool EditorCheckLoadManifest(ref string manifestName, Action<AssetBundle> loadedCallback = null)
		{
			// Returns false here so every request takes the normal path; the other hooks below
			// also return false, so local bundles are not used.
			return false;
		}
		protected virtual bool EditorCheckLoadBundle(Action<AssetBundle> onComplete = null)
		{
			return false;
		}
		protected virtual bool EditorCheckDownloadBundle(Action<AssetBundle> onComplete = null)
		{
			return false;
		}
		protected virtual bool CanUseLocalBundles()
		{
			return false;
		}
		// End Region - Methods that are overridden in 'AssetBundleLoaderEditor'
	}
}
