// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager and LoadSceneMode (engine stand-in; Unity cannot run here).
// A scene is a content entry ({"objects": [GameObject entries]}) found by name: first among the
// scenes of the bundles loaded now, then among the built-in scenes the host registers. Loads finish on the next frame.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public class SceneManager
	{
		private static readonly Dictionary<string, JObject> _builtInScenes = new Dictionary<string, JObject>();
		private static readonly Dictionary<string, KeyValuePair<JObject, AssetBundle>> _bundleScenes = new Dictionary<string, KeyValuePair<JObject, AssetBundle>>();
		private static int _lastSceneId;

		/// <summary>Adds a scene built into the app (the host's part): its name and its entry, {"objects": [GameObject entries]}.</summary>
		public static void RegisterBuiltInScene(string name, string entryJson)
		{
			_builtInScenes[name] = SerializedData.ParseObject(entryJson);
		}

		/// <summary>
		/// Unity's LoadScene also takes a build index; this stub takes only a name, matched by file
		/// name with folder and extension dropped.
		/// </summary>
		public static void LoadScene(string sceneName)
		{
			LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			LoadSceneAsync(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		/// <summary>Loads the scene at the start of the next frame (later if allowSceneActivation is false); null when no such scene is loadable.</summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			string name = Path.GetFileNameWithoutExtension(sceneName ?? string.Empty);
			KeyValuePair<JObject, AssetBundle> bundleScene;
			JObject entry;
			AssetLookup assets;
			if (_bundleScenes.TryGetValue(name, out bundleScene))
			{
				entry = bundleScene.Key;
				assets = bundleScene.Value.LoadAsset;
			}
			else if (_builtInScenes.TryGetValue(name, out entry))
			{
				assets = Resources.Load;
			}
			else
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return null;
			}
			AsyncOperation operation = new AsyncOperation();
			EngineLoop.AddFrameCallback(() =>
			{
				if (!operation.allowSceneActivation)
				{
					return false;
				}
				try
				{
					Activate(name, entry, assets, mode);
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
				}
				operation.Complete();
				return true;
			});
			return operation;
		}

		private static void Activate(string name, JObject entry, AssetLookup assets, LoadSceneMode mode)
		{
			Debug.Log("SceneManager: loading scene " + name + " (" + mode + ")");
			List<GameObject> roots = ContentLoader.BuildScene(entry, assets);
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in EngineLoop.AllObjects.Where(o => o.transform.parent == null && o._sceneId != SceneRegistry.DontDestroyOnLoadSceneId))
				{
					EngineLoop.DestroyNow(go);
				}
			}
			int sceneId = ++_lastSceneId;
			if (mode == LoadSceneMode.Single)
			{
				SceneRegistry.ActiveSceneId = sceneId;
			}
			foreach (GameObject root in roots)
			{
				root._sceneId = sceneId;
				root.RegisterHierarchy();
			}
			foreach (GameObject root in roots)
			{
				root.ActivateHierarchy();
			}
		}

		internal static void AddBundleScene(string name, JObject entry, AssetBundle bundle)
		{
			if (!string.IsNullOrEmpty(name))
			{
				_bundleScenes[name] = new KeyValuePair<JObject, AssetBundle>(entry, bundle);
			}
		}

		internal static void RemoveBundleScenes(AssetBundle bundle)
		{
			foreach (string name in _bundleScenes.Where(s => ReferenceEquals(s.Value.Value, bundle)).Select(s => s.Key).ToList())
			{
				_bundleScenes.Remove(name);
			}
		}
	}
}
