// Stand-in for Unity's UnityEngine.AssetBundle, AssetBundleCreateRequest, AssetBundleRequest, AssetBundleManifest and
// Hash128 (engine stand-in; Unity cannot run here). A bundle is one JSON file listing its assets;
// the assets are built the first time they are loaded; the scenes it holds can be loaded while it is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		private readonly List<JObject> _entries = new List<JObject>();
		private readonly Dictionary<JObject, Object> _assets = new Dictionary<JObject, Object>();

		private AssetBundle()
		{
		}

		/// <summary>The bundle in the text, or null (with an error logged) when it is not a bundle.</summary>
		private static AssetBundle Open(byte[] data, string defaultName)
		{
			JObject json;
			try
			{
				json = SerializedData.Parse(data == null ? null : Encoding.UTF8.GetString(data)) as JObject;
			}
			catch (ArgumentException e)
			{
				Debug.LogError("AssetBundle: " + defaultName + ": " + e.Message);
				return null;
			}
			if (json == null || !(json["assets"] is JArray assets))
			{
				Debug.LogError("AssetBundle: " + defaultName + " is not a bundle");
				return null;
			}
			AssetBundle bundle = new AssetBundle();
			bundle.name = (string)json["name"] ?? defaultName;
			foreach (JObject entry in assets.OfType<JObject>())
			{
				if (ContentLoader.IsScene(entry))
				{
					SceneManager.AddBundleScene((string)entry["name"], entry, bundle);
				}
				else
				{
					bundle._entries.Add(entry);
				}
			}
			return bundle;
		}

		private static string NameFromPath(string path)
		{
			string fileName = Path.GetFileName(path);
			int hash = fileName.IndexOf('~');
			return hash >= 0 ? fileName.Substring(0, hash) : Path.GetFileNameWithoutExtension(fileName);
		}

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			return Open(binary, string.Empty);
		}

		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
		{
			AssetBundleCreateRequest request = new AssetBundleCreateRequest();
			request.CompleteNextFrame(() => request.assetBundle = Open(binary, string.Empty));
			return request;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundleCreateRequest request = new AssetBundleCreateRequest();
			request.CompleteNextFrame(() =>
			{
				if (File.Exists(path))
				{
					request.assetBundle = Open(File.ReadAllBytes(path), NameFromPath(path));
				}
				else
				{
					Debug.LogError("AssetBundle: unable to open " + path);
				}
			});
			return request;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return (T)LoadAsset(name, typeof(T));
		}

		/// <summary>The asset of that name (case ignored; a path or an extension may be given) and type.</summary>
		public Object LoadAsset(string name, Type type)
		{
			string wanted = Path.GetFileNameWithoutExtension(name ?? string.Empty);
			foreach (JObject entry in _entries.Where(e => string.Equals((string)e["name"], wanted, StringComparison.OrdinalIgnoreCase)))
			{
				Object asset = ContentLoader.AsType(Get(entry), type);
				if (asset != null)
				{
					return asset;
				}
			}
			return null;
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest request = new AssetBundleRequest();
			request.CompleteNextFrame(() => request.asset = LoadAsset(name, type));
			return request;
		}

		public Object[] LoadAllAssets(Type type)
		{
			return _entries.Select(e => ContentLoader.AsType(Get(e), type)).Where(a => a != null).ToArray();
		}

		public AssetBundleRequest LoadAllAssetsAsync(Type type)
		{
			AssetBundleRequest request = new AssetBundleRequest();
			request.CompleteNextFrame(() => request.allAssets = LoadAllAssets(type));
			return request;
		}

		/// <summary>Unloads the bundle (its scenes can no longer be loaded); with true, the assets loaded from it are destroyed too.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			SceneManager.RemoveBundleScenes(this);
			if (unloadAllLoadedObjects)
			{
				foreach (Object asset in _assets.Values.Where(a => a != null))
				{
					EngineLoop.DestroyNow(asset);
				}
			}
			_assets.Clear();
			_destroyed = true;
		}

		private Object Get(JObject entry)
		{
			Object asset;
			if (!_assets.TryGetValue(entry, out asset) || asset == null)
			{
				try
				{
					asset = ContentLoader.CreateAsset(entry, (string)entry["name"], null, LoadAsset);
				}
				catch (Exception e)
				{
					Debug.LogError("AssetBundle " + name + ": asset " + entry["name"] + ": " + e.Message);
					asset = null;
				}
				_assets[entry] = asset;
			}
			return asset;
		}
	}

	public sealed class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		private Object[] _allAssets;

		public Object asset { get; internal set; }

		public Object[] allAssets
		{
			get { return _allAssets ?? (asset != null ? new[] { asset } : new Object[0]); }
			internal set { _allAssets = value; }
		}
	}

	/// <summary>The bundles of a build, their hashes and dependencies; a data asset named "AssetBundleManifest" in a manifest bundle.</summary>
	public sealed class AssetBundleManifest : Object
	{
		[Serializable]
		private class BundleInfo
		{
			public string name;
			public string hash;
			public string[] dependencies;
		}

		[SerializeField]
		private List<BundleInfo> bundles = new List<BundleInfo>();

		private AssetBundleManifest()
		{
		}

		public string[] GetAllAssetBundles()
		{
			return bundles.Select(b => b.name).ToArray();
		}

		/// <summary>Every bundle the bundle needs, directly or through others.</summary>
		public string[] GetAllDependencies(string assetBundleName)
		{
			List<string> found = new List<string>();
			Queue<string> pending = new Queue<string>(new[] { assetBundleName });
			while (pending.Count > 0)
			{
				BundleInfo info = Find(pending.Dequeue());
				foreach (string dependency in info?.dependencies ?? new string[0])
				{
					if (dependency != assetBundleName && !found.Contains(dependency))
					{
						found.Add(dependency);
						pending.Enqueue(dependency);
					}
				}
			}
			return found.ToArray();
		}

		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			BundleInfo info = Find(assetBundleName);
			return info == null ? new Hash128() : Hash128.Parse(info.hash);
		}

		private BundleInfo Find(string assetBundleName)
		{
			return bundles.FirstOrDefault(b => string.Equals(b.name, assetBundleName, StringComparison.OrdinalIgnoreCase));
		}
	}

	/// <summary>A bundle's version hash: the hex text the manifest gives (32 zeros when unset).</summary>
	public struct Hash128
	{
		private string _hex;

		public bool isValid
		{
			get { return !string.IsNullOrEmpty(_hex) && _hex.Any(c => c != '0'); }
		}

		public static Hash128 Parse(string hashString)
		{
			return new Hash128 { _hex = (hashString ?? string.Empty).Trim().ToLowerInvariant() };
		}

		public override string ToString()
		{
			return string.IsNullOrEmpty(_hex) ? new string('0', 32) : _hex;
		}
	}
}
