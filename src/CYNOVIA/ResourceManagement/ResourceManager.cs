/*
 * Loads Unity asset bundles, bundle assets and URI textures for the client, caches them, and
 * collapses repeated requests into one pending callback per key. The constructor registers one
 * trackable per listed bundle with a loading tracker, then registers the manager itself, whose
 * progress and isDone are measured against the asset list that StartLoad requests. Each loaded
 * asset is cached under two keys, one without a type and one with a type, which is why the asset
 * counts are doubled. Callbacks for pending loads are combined into one delegate per key, invoked
 * once when the load completes, and then removed. Dispose aborts pending texture loads, clears
 * every cache, and unloads the cached bundles.
 */
using System;
using System.Collections.Generic;
using SyneMex.LoadingManagement;
using SyneMex.AssetLoading;
using SyneMex.ServerComs.Models;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using System.Text;
using CYNOVIA.AssetBundles;
using CYNOVIA.LoadingManagement;
using CYNOVIA.Models;
using CYNOVIA.Utils;

namespace CYNOVIA.ResourceManagement
{
	public class ResourceManager : ILoadingTrackable
	{
		private ResourceData _resourceData;
		/// <summary>
		/// Keyed by the name that BundleMapperModel maps the bundle name to, not by the name the
		/// caller passed.
		/// </summary>
		private readonly Dictionary<string, AssetBundle> _bundles = new Dictionary<string, AssetBundle>();
		/// <summary>
		/// Holds one combined delegate per mapped bundle name; OnBundleLoaded invokes it once and
		/// then removes it.
		/// </summary>
		private readonly Dictionary<string, Action<AssetBundle>> _bundleCallbacks = new Dictionary<string, Action<AssetBundle>>();
		/// <summary>
		/// Maps asset ids to GetAssetKey keys and is filled by StartLoad; a duplicate id makes
		/// Dictionary.Add throw.
		/// </summary>
		private readonly Dictionary<string, string> _idToAssetMap = new Dictionary<string, string>();
		/// <summary>
		/// Each asset normally appears twice, under its untyped key and its typed key; a failed
		/// async load stores null under both.
		/// </summary>
		private readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
		private readonly Dictionary<string, Action<Object, string>> _assetCallbacks = new Dictionary<string, Action<Object, string>>();
		private readonly Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();
		private readonly Dictionary<string, Action<Texture2D>> _textureCallbacks = new Dictionary<string, Action<Texture2D>>();
		/// <summary>
		/// Records the in-flight operation for each URI, so a repeated request reuses it instead of
		/// starting a second download.
		/// </summary>
		private readonly Dictionary<string, AsyncOperation> _textureLoaders = new Dictionary<string, AsyncOperation>();
		private StringBuilder _keyBuilder = new StringBuilder();

		public ResourceManager(ResourceData resourceData, Action onLoadedCallback)
		{
			if(resourceData != null)
			{
				_resourceData = resourceData;

				LoadingTracker tracker = LoadingManager.CreateLoadTracker(UniqueIdUtil.GetUniqueIdStr());
				tracker.AddOnCompleteListener(onLoadedCallback);

				foreach(string assetBundle in _resourceData.assetBundles)
				{
					tracker.AddTrackable(new LoadClientAssetBundleTrackable(assetBundle, OnBundleLoaded, OnBundleLoadError), 1, 1);
				}

				tracker.AddTrackable(this, 2, 1);
				tracker.StartLoading();
			}
			else
			{
				onLoadedCallback();
			}
		}

		#region ILoadingTrackable methods
		public float progress
		{
			get
			{
				if(_resourceData.assets.Length == 0)
				{
					return 1;
				}

				// Counts cache entries, two per asset. With 3 listed assets and 2 of them loaded,
				// there are 4 entries, so progress is 4/6, about 0.67.
				return (float)_assets.Count/(_resourceData.assets.Length*2);
			}
		}
		public bool isDone
		{
			get
			{
				if(_resourceData.assets.Length == 0)
				{
					return true;
				}

				// Uses >= because loads made outside StartLoad also add entries to _assets.
				return _assets.Count >= _resourceData.assets.Length*2;
			}
		}
		public uint weight { get; set; }
		#endregion

		public void StartLoad()
		{
			foreach(AssetData asset in _resourceData.assets)
			{
				// A missing id throws at once, so the assets after it in the list are never
				// requested.
				if(string.IsNullOrEmpty(asset.id))
				{
					throw new Exception(string.Format("ResourceManager::StartLoad Asset '{0}' has no ID", asset.assetName));
				}

				if(string.IsNullOrEmpty(asset.assetType))
				{
					// Untyped assets map to the key without a type; OnAssetLoaded fills that key
					// along with a key built from the runtime type.
					_idToAssetMap.Add(asset.id, GetAssetKey(asset.bundleName, asset.assetName));
					LoadAssetAsync(asset.bundleName, asset.assetName);
				}
				else
				{
					// Type.GetType searches only the calling assembly and mscorlib unless the name
					// is assembly-qualified.
					Type type = Type.GetType(asset.assetType);
					// An unresolved type is only logged. With a null type, GetAssetKey drops the
					// suffix, so the id maps to the untyped key.
					if(type == null)
					{
						Debug.LogErrorFormat("ResourceManager::StartLoad Could not find type for assetId:{0} bundle:{1} assetName:{2} type:{3}.", asset.id, asset.bundleName, asset.assetName, asset.assetType);
					}

					_idToAssetMap.Add(asset.id, GetAssetKey(asset.bundleName, asset.assetName, type));
					LoadAssetAsync(asset.bundleName, asset.assetName, type);
				}
			}
		}

		public void LoadAssetBundle(string assetBundleName, Action<AssetBundle> loadedCallback = null, Action<string> errorCallback = null)
		{
			// The cache key uses the mapped name, but the load request below uses the raw name.
			string bundleKey = BundleMapperModel.Instance.GetBundleName(assetBundleName);
			if(!_bundles.ContainsKey(bundleKey))
			{
				if(loadedCallback != null)
				{
					if(_bundleCallbacks.ContainsKey(bundleKey))
					{
						_bundleCallbacks[bundleKey] = (Action<AssetBundle>)Delegate.Combine(_bundleCallbacks[bundleKey], loadedCallback);
					}
					else
					{
						_bundleCallbacks[bundleKey] = loadedCallback;
					}
				}

				// No in-flight record is kept for bundles, so each call made while the bundle is
				// uncached issues a load request. OnBundleLoaded stores the bundle and drains the
				// queued callbacks.
				AssetBundleManager.LoadClientAssetBundle(assetBundleName, OnBundleLoaded, errorCallback);
			}
			else if(loadedCallback != null)
			{
				loadedCallback(_bundles[bundleKey]);
			}
		}

		public Object GetAsset(string assetId)
		{
			// For an unknown id, GetAssetName logs and returns null, and the dictionary indexer
			// then throws ArgumentNullException.
			return _assets[GetAssetName(assetId)];
		}

		public T GetAsset<T>(string assetId) where T : Object
		{
			// The cast throws InvalidCastException if the cached object is not a T. A null entry
			// from a failed load casts to null.
			return (T) _assets[GetAssetName(assetId)];
		}

		public Object LoadAsset(string assetBundleName, string assetName)
		{
			string key = GetAssetKey(assetBundleName, assetName);
			if(!_assets.ContainsKey(key))
			{
				Object asset = AssetBundleManager.LoadClientAsset(assetBundleName, assetName);

				_assets.Add(key, asset);
				// The typed key uses the runtime type. A Texture2D loaded this way is found under
				// the typeof(Texture2D) key but not the typeof(Texture) key.
				_assets.Add(GetAssetKey(assetBundleName, assetName, asset.GetType()), asset);
			}

			return _assets[key];
		}

		public Object LoadAsset(string assetBundleName, string assetName, Type type)
		{
			string key = GetAssetKey(assetBundleName, assetName, type);
			if(!_assets.ContainsKey(key))
			{
				Object asset = AssetBundleManager.LoadClientAsset(assetBundleName, assetName, type);

				_assets.Add(GetAssetKey(assetBundleName, assetName), asset);
				_assets.Add(key, asset);
			}

			return _assets[key];
		}

		public T LoadAsset<T>(string assetBundleName, string assetName) where T : Object
		{
			return (T) LoadAsset(assetBundleName, assetName, typeof(T));
		}

		public AssetBundleRequest LoadAssetAsync(string assetBundleName, string assetName, Action<Object, string> callback = null)
		{
			AssetBundleRequest loader = null;
			string key = GetAssetKey(assetBundleName, assetName);
			if(!_assets.ContainsKey(key))
			{
				if(callback != null)
				{
					if(_assetCallbacks.ContainsKey(key))
					{
						_assetCallbacks[key] = (Action<Object, string>)Delegate.Combine(_assetCallbacks[key], callback);
					}
					else
					{
						_assetCallbacks[key] = callback;
					}
				}

				// OnAssetLoaded receives a null type here, so it builds the typed key from the
				// asset's runtime type.
				loader = AssetBundleManager.LoadClientAssetAsync(assetBundleName, assetName, (asset, request) => OnAssetLoaded(asset, request, null));
			}
			else if(callback != null)
			{
				// On a cache hit, the callback runs synchronously with the mapped bundle name and
				// the method returns a null request.
				callback(_assets[key], BundleMapperModel.Instance.GetBundleName(assetBundleName));
			}

			return loader;
		}

		public AssetBundleRequest LoadAssetAsync(string assetBundleName, string assetName, Type type, Action<Object, string> callback = null)
		{
			AssetBundleRequest loader = null;
			string key = GetAssetKey(assetBundleName, assetName, type);
			if(!_assets.ContainsKey(key))
			{
				if(callback != null)
				{
					if(_assetCallbacks.ContainsKey(key))
					{
						_assetCallbacks[key] = (Action<Object, string>)Delegate.Combine(_assetCallbacks[key], callback);
					}
					else
					{
						_assetCallbacks[key] = callback;
					}
				}

				loader = AssetBundleManager.LoadClientAssetAsync(assetBundleName, assetName, type, (asset, request) => OnAssetLoaded(asset, request, type));
			}
			else if(callback != null)
			{
				callback(_assets[key], BundleMapperModel.Instance.GetBundleName(assetBundleName));
			}

			return loader;
		}

		public AssetBundleRequest LoadAssetAsync<T>(string assetBundleName, string assetName, Action<Object, string> callback = null) where T : Object
		{
			return LoadAssetAsync(assetBundleName, assetName, typeof(T), callback);
		}

		public Sprite GetSprite(string assetId, string spriteName)
		{
			return GetAsset<SpriteBook>(assetId).GetSpriteByName(spriteName);
		}

		public Sprite LoadSprite(string assetBundleName, string spriteName)
		{
			// Relies on a naming convention: bundle "ui" is expected to contain an asset named
			// "uiSpriteBook".
			SpriteBook spriteBook = LoadAsset<SpriteBook>(assetBundleName, assetBundleName+"SpriteBook");
			return spriteBook.GetSpriteByName(spriteName);
		}

		public AsyncOperation LoadTexture(string uri, Action<Texture2D> onCompleteCallback, Action<string> onErrorCallback = null)
		{
			AsyncOperation op = null;
			if(!_textures.ContainsKey(uri))
			{
				if(onCompleteCallback != null)
				{
					if(_textureCallbacks.ContainsKey(uri))
					{
						_textureCallbacks[uri] = (Action<Texture2D>) Delegate.Combine(_textureCallbacks[uri], onCompleteCallback);
					}
					else
					{
						_textureCallbacks[uri] = onCompleteCallback;
					}
				}

				// Only the first request for a URI starts a load; later ones just queue their
				// callback and receive the same operation.
				if(!_textureLoaders.ContainsKey(uri))
				{
					// The error handler removes the loader so a later call can retry. It captures
					// only the first caller's onErrorCallback, and queued completion callbacks
					// stay in _textureCallbacks.
					_textureLoaders[uri] = AssetBundleManager.LoadTexture(uri, OnTextureLoaded, error =>
					{
						_textureLoaders.Remove(uri);
						if(onErrorCallback != null)
						{
							onErrorCallback(error);
						}
					});
				}

				op = _textureLoaders[uri];
			}
			else if(onCompleteCallback != null)
			{
				onCompleteCallback(_textures[uri]);
			}

			return op;
		}

		public void Dispose()
		{
			_textureLoaders.Clear();
			// Aborts by URI, using the keys of the pending callbacks.
			foreach(KeyValuePair<string, Action<Texture2D>> kvp in _textureCallbacks)
			{
				AssetBundleManager.AbortLoadTexture(kvp.Key);
			}
			_textureCallbacks.Clear();
			_textures.Clear();

			_assetCallbacks.Clear();
			_assets.Clear();

			_bundleCallbacks.Clear();
			foreach(KeyValuePair<string, AssetBundle> kvp in _bundles)
			{
				// Unloads by the mapped name, because that is how _bundles is keyed.
				AssetBundleManager.UnloadClientAssetBundle(kvp.Key);
			}
			_bundles.Clear();
		}

		/************ PRIVATE ************/

		private string GetAssetKey(string bundleName, string assetName, Type type = null)
		{
			// Resets the shared builder, since every key is built in this one instance.
			_keyBuilder.Length = 0;
			_keyBuilder.Append(BundleMapperModel.Instance.GetBundleName(bundleName));
			_keyBuilder.Append(assetName);
			if(type != null)
			{
				// Appends type.ToString() with no separator. Mapped bundle "ui", asset "Logo" and
				// Texture2D give "uiLogoUnityEngine.Texture2D".
				_keyBuilder.Append(type);
			}
			return _keyBuilder.ToString();
		}

		private string GetAssetName(string assetId)
		{
			string assetName;
			if(!_idToAssetMap.TryGetValue(assetId, out assetName))
			{
				Debug.LogErrorFormat("ResourceManager::GetAssetName - Could not find: {0}", assetId);
			}
			// Returns null when the id is unknown, after logging.
			return assetName;
		}

		private void OnBundleLoaded(AssetBundle bundle)
		{
			// Maps bundle.name so the key matches the one LoadAssetBundle checked.
			string bundleName = BundleMapperModel.Instance.GetBundleName(bundle.name);

			_bundles[bundleName] = bundle;
			if(_bundleCallbacks.ContainsKey(bundleName))
			{
				_bundleCallbacks[bundleName](bundle);
				_bundleCallbacks.Remove(bundleName);
			}
		}

		private void OnBundleLoadError(string error)
		{
			Debug.LogErrorFormat("ResourceManager::OnBundleLoadError - {0}", error);
		}

		private void OnAssetLoaded(Object asset, AssetRequest request, Type type)
		{
			if(asset == null)
			{
				Debug.LogErrorFormat("ResourceManager::OnAssetLoaded - Could not find asset '{0}' in bundle '{1}'", request.AssetName, request.BundleName);
				// Storing null still adds two entries, so isDone can complete after a failure;
				// callbacks queued for this asset are not invoked and stay queued.
				_assets[GetAssetKey(BundleMapperModel.Instance.GetBundleName(request.BundleName), request.AssetName)] = null;
				_assets[GetAssetKey(BundleMapperModel.Instance.GetBundleName(request.BundleName), request.AssetName, type ?? typeof(Object))] = null;
			}
			else 
			{
				// Prefers the requested type and falls back to the runtime type, matching the keys
				// that LoadAsset writes.
				string assetKey = GetAssetKey(BundleMapperModel.Instance.GetBundleName(request.BundleName), request.AssetName, type ?? asset.GetType());
				string assetKeyNoType = GetAssetKey(BundleMapperModel.Instance.GetBundleName(request.BundleName), request.AssetName);
				_assets[assetKey] = asset;
				_assets[assetKeyNoType] = asset;
				// Drains only one queue, the typed one first. Callbacks queued under the untyped
				// key remain when a typed queue also existed.
				if(_assetCallbacks.ContainsKey(assetKey))
				{
					_assetCallbacks[assetKey](asset, request.BundleName);
					_assetCallbacks.Remove(assetKey);
				}
				else if(_assetCallbacks.ContainsKey(assetKeyNoType))
				{
					_assetCallbacks[assetKeyNoType](asset, request.BundleName);
					_assetCallbacks.Remove(assetKeyNoType);
				}
			}
		}

		private void OnTextureLoaded(Texture2D texture, string uri)
		{
			// Dictionary.Add throws if the URI is already cached.
			_textures.Add(uri, texture);

			if(_textureCallbacks.ContainsKey(uri))
			{ 
				_textureCallbacks[uri](texture);
				_textureCallbacks.Remove(uri);
			}

			// Removed after the callbacks run, so a LoadTexture call made during a callback finds
			// the texture already cached.
			_textureLoaders.Remove(uri);
		}
	}
}
