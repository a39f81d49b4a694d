/*
 * Acts as a static front for the client and slots bundle loaders, one asset loader and
 * TextureLoader. Initialize comes first: it builds per-platform client and slots folders under
 * persistentDataPath, hands them to the loaders and registers them with CacheManager using the
 * given expiry values. Client calls turn a logical name into a bundle name through
 * BundleMapperModel before reaching the loader. Slots calls pass names as given, or lowercase them
 * and strip ".unity3d" first. Each download passes RETRY, and Update advances all loaders and
 * textures.
 */
using UnityEngine;
using System;
using System.IO;
using SyneMex.AssetLoading;
using SyneMex.AssetBundles;
using SyneMex.AssetBundles.Bundles;
using SyneMex.CacheManagement;
using SyneMex.TextureLoading;
using CYNOVIA.Models;

namespace CYNOVIA.AssetBundles
{
	public static class AssetBundleManager
	{
		// How many times we should try to download the bundle before dispatch an error
		private const int RETRY = 3;

		/// <summary>
		/// The client loader gets mapped bundle names, while the slots loader gets names as the
		/// caller gives them.
		/// </summary>
		private static AssetBundleLoader _clientBundleLoader = new AssetBundleLoader();
		private static SlotsAssetBundleLoader _slotsBundleLoader = new SlotsAssetBundleLoader();
		private static AssetLoader _clientAssetLoader = new AssetLoader();

		/// <summary>
		/// Null until Initialize has run.
		/// </summary>
		public static string SlotsBaseFilePath { get { return _slotsBaseFilePath; }}
		private static string _slotsBaseFilePath;
		
		public static string ClientBaseFilePath { get { return _clientBaseFilePath; }}
		private static string _clientBaseFilePath;

//-------------------------------------------------------------------------------------------------
// General

		public static void Initialize(string clientBasePath, int clientCacheExpireTime, string slotsBasePath, int slotsCacheExpireTime)
		{
			// client bundle
			_clientBaseFilePath = Path.Combine(Path.Combine(Application.persistentDataPath, Utils.PlatformUtil.GetPlatformStr()), "client");
			// Creates the folder so the loader and CacheManager can write into it on first run.
			if(!Directory.Exists(_clientBaseFilePath))
			{
				Directory.CreateDirectory(_clientBaseFilePath);
			}
			// The loader gets the remote base path and the local folder it should cache into.
			_clientBundleLoader.Initialize(clientBasePath, _clientBaseFilePath);
			// Files in this folder are handled by CacheManager with the client expiry value; the
			// slots folder gets its own value.
			CacheManager.AddCacheDir(_clientBaseFilePath, clientCacheExpireTime);

			// slots bundle
			_slotsBaseFilePath = Path.Combine(Path.Combine(Application.persistentDataPath, Utils.PlatformUtil.GetPlatformStr()), "slots");
			if(!Directory.Exists(_slotsBaseFilePath))
			{
				Directory.CreateDirectory(_slotsBaseFilePath);
			}
			_slotsBundleLoader.Initialize(slotsBasePath, _slotsBaseFilePath);
			CacheManager.AddCacheDir(_slotsBaseFilePath, slotsCacheExpireTime);
		}

		public static BaseBundle LoadClientManifest(string manifestName, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			return _clientBundleLoader.LoadManifest(manifestName, RETRY, onComplete, onError);
		}
		
		public static BaseBundle LoadClientAssetBundle(string assetBundleName, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			// The logical name is mapped through BundleMapperModel, as in every client method that
			// names a bundle, so callers never pass real bundle names.
			return _clientBundleLoader.LoadAssetBundle(BundleMapperModel.Instance.GetBundleName(assetBundleName), RETRY, onComplete, onError);
		}
		
		public static BaseBundle DownloadClientAssetBundle(string assetBundleName, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			return _clientBundleLoader.DownloadAssetBundle(BundleMapperModel.Instance.GetBundleName(assetBundleName), RETRY, onComplete, onError);
		}
		
		public static bool HasClientAssetBundle(string assetBundleName)
		{
			return _clientBundleLoader.HasAssetBundle(BundleMapperModel.Instance.GetBundleName(assetBundleName));
		}

		public static void UnloadClientAssetBundle(string assetBundleName)
		{
			_clientBundleLoader.UnloadAssetBundle(BundleMapperModel.Instance.GetBundleName(assetBundleName));
		}

		public static string GetSlotsAssetBundleFileName(string assetBundleFileName)
		{
			// ToLower runs before Replace, so both "Reels.unity3d" and "REELS.UNITY3D" become
			// "reels".
			return assetBundleFileName.ToLower().Replace(".unity3d", string.Empty);
		}
		
		public static void UnloadSlotsAssetBundle(string assetBundleName)
		{
			_slotsBundleLoader.UnloadAssetBundle(assetBundleName);
		}

		public static string GetSlotsAssetBundlePath(string assetBundleName)
		{
			bool isEmbedded = false;
			// The embedded flag is set by the loader but ignored here; the path comes back either
			// way.
			return _slotsBundleLoader.GetAssetBundlePathCheckEmbed(GetSlotsAssetBundleFileName(assetBundleName), ref isEmbedded);
		}
		
		public static bool IsAssetBundleCached(string assetBundleName)
		{
			bool isEmbedded = false;
			string assetBundlePath = _slotsBundleLoader.GetAssetBundlePathCheckEmbed(GetSlotsAssetBundleFileName(assetBundleName), ref isEmbedded);
			// An embedded bundle counts as cached, so its file is never checked.
			if(isEmbedded)
			{
				return true;
			}
			// Otherwise the bundle is cached only if its file exists at the resolved path.
			return File.Exists(assetBundlePath);
		}

		public static string GetSlotsLooseAssetPath(string assetName)
		{
			return _slotsBundleLoader.GetLooseAssetPath(assetName);
		}
		
		public static UnityEngine.Object LoadClientAsset(string bundleName, string assetName)
		{
			return LoadClientAsset<UnityEngine.Object>(bundleName, assetName);
		}
		
		public static UnityEngine.Object LoadClientAsset(string bundleName, string assetName, Type type)
		{
			// The bundle is looked up by its mapped name, and the asset loader reads the named
			// asset from it.
			var ab = _clientBundleLoader.GetAssetBundle(BundleMapperModel.Instance.GetBundleName(bundleName));
			return _clientAssetLoader.LoadAsset(ab, assetName, type);
		}
		
		public static T LoadClientAsset<T>(string bundleName, string assetName) where T : UnityEngine.Object
		{
			// The non-generic overload asks for typeof(T), so this cast matches the requested
			// type.
			return (T)LoadClientAsset(bundleName, assetName, typeof(T));
		}
		
		public static UnityEngine.Object[] LoadAllClientAssets(string bundleName)
		{
			return LoadAllClientAssets<UnityEngine.Object>(bundleName);
		}
		
		public static UnityEngine.Object[] LoadAllClientAssets(string bundleName, Type type)
		{
			var ab = _clientBundleLoader.GetAssetBundle(BundleMapperModel.Instance.GetBundleName(bundleName));
			return _clientAssetLoader.LoadAllAssets(ab, type);
		}
		
		public static T[] LoadAllClientAssets<T>(string bundleName) where T : UnityEngine.Object
		{
			// Each loaded object is cast to T one by one, giving a typed array of the same length.
			return Array.ConvertAll<UnityEngine.Object, T>(LoadAllClientAssets(bundleName, typeof(T)), item => (T)item);
		}
		
		public static AssetBundleRequest LoadClientAssetAsync(string bundleName, string assetName, Action<UnityEngine.Object, AssetRequest> callback = null)
		{
			return LoadClientAssetAsync<UnityEngine.Object>(bundleName, assetName, callback);
		}
		
		public static AssetBundleRequest LoadClientAssetAsync(string bundleName, string assetName, Type type, Action<UnityEngine.Object, AssetRequest> callback = null)
		{
			var ab = _clientBundleLoader.GetAssetBundle(BundleMapperModel.Instance.GetBundleName(bundleName));
			// The callback gets the loaded object with its AssetRequest, and the returned request
			// can be watched by the caller.
			return _clientAssetLoader.LoadAssetAsync(ab, assetName, type, callback);
		}

		public static AssetBundleRequest LoadClientAssetAsync<T>(string bundleName, string assetName, Action<UnityEngine.Object, AssetRequest> callback = null) where T : UnityEngine.Object
		{
			return LoadClientAssetAsync(bundleName, assetName, typeof(T), callback);
		}

		public static AssetBundleRequest LoadAllClientAssetsAsync(string bundleName, Action<UnityEngine.Object[], AssetRequest> callback = null)
		{
			return LoadAllClientAssetsAsync<UnityEngine.Object>(bundleName, callback);
		}
		
		public static AssetBundleRequest LoadAllClientAssetsAsync(string bundleName, Type type, Action<UnityEngine.Object[], AssetRequest> callback = null)
		{
			var ab = _clientBundleLoader.GetAssetBundle(BundleMapperModel.Instance.GetBundleName(bundleName));
			// Loads every asset of the given type from the mapped bundle without blocking.
			return _clientAssetLoader.LoadAllAssetsAsync(ab, type, callback);
		}

		public static AssetBundleRequest LoadAllClientAssetsAsync<T>(string bundleName, Action<UnityEngine.Object[], AssetRequest> callback = null) where T : UnityEngine.Object
		{
			return LoadAllClientAssetsAsync(bundleName, typeof(T), callback);
		}

		public static BaseBundle LoadSlotsManifest(string manifestName, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			return _slotsBundleLoader.LoadManifest(manifestName, RETRY, onComplete, onError);
		}
		
		public static BaseBundle DownloadSlotsAssetBundle(string assetBundleName, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			// Unlike the client download, this name is not mapped, so it must already be the slots
			// bundle name.
			return _slotsBundleLoader.DownloadAssetBundle(assetBundleName, RETRY, onComplete, onError);
		}
		
		public static BaseBundle DownloadSlotsLooseAsset(string assetBundleName, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			return _slotsBundleLoader.DownloadLooseAsset(assetBundleName, RETRY, onComplete, onError);
		}

		public static AsyncOperation LoadTexture(string uri, Action<Texture2D, string> onCompleteCallback, Action<string> onErrorCallback = null)
		{
			// Textures use the same retry count as bundles; completion passes the texture and a
			// string.
			return TextureLoader.LoadTexture(uri, onCompleteCallback, RETRY, onErrorCallback);
		}
		
		public static void AbortLoadTexture(string uri)
		{
			TextureLoader.Abort(uri);
		}

		public static void Reset(bool logReset = false)
		{
			// The two bundle loaders are reset in place, the asset loader is replaced with a new
			// instance, and the base paths stay as they are.
			_clientBundleLoader.Reset();
			_slotsBundleLoader.Reset();
			_clientAssetLoader = new AssetLoader();
			TextureLoader.Reset();
		}

		public static void SetSuppressBundleUnloadWarnings(bool val)
		{
			// Sets a static field on the AssetBundleLoader class, not on either loader instance.
			AssetBundleLoader._suppressUnloadWarnings = val;
		}

		/// <summary>
		/// The caller must call this regularly for loads and callbacks to move forward; it updates
		/// the client loader, asset loader, slots loader, then textures.
		/// </summary>
		public static void Update()
		{
			_clientBundleLoader.Update();
			_clientAssetLoader.Update();
			_slotsBundleLoader.Update();
			TextureLoader.Update();
		}
	}
}
