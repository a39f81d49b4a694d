// Stand-in for Unity's UnityEngine.Resources (engine stand-in; Unity cannot run here): files under Resources/ next to the
// program. "<path>.json" holds one content entry (a data asset or a prefab); other files, or any
// file loaded as a TextAsset, give a TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

		/// <summary>The Resources folder (the host or a test may point it elsewhere).</summary>
		public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string full = Path.Combine(Root, path ?? string.Empty);
			string folder = Path.GetDirectoryName(full);
			string fileName = Path.GetFileName(full);
			if (!Directory.Exists(folder) || fileName.Length == 0)
			{
				return null;
			}
			// A file name with its extension also matches here; Unity's Resources.Load takes the
			// path without the extension and finds nothing with one.
			IEnumerable<string> files = Directory.GetFiles(folder)
				.Where(f => Path.GetFileName(f) == fileName || Path.GetFileNameWithoutExtension(f) == fileName)
				.OrderBy(f => f, StringComparer.Ordinal);
			foreach (string file in files)
			{
				Object asset = ContentLoader.AsType(LoadFile(file, systemTypeInstance), systemTypeInstance);
				if (asset != null)
				{
					return asset;
				}
			}
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			string folder = Path.Combine(Root, path ?? string.Empty);
			if (!Directory.Exists(folder))
			{
				return new T[0];
			}
			return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
				.OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => ContentLoader.AsType(LoadFile(f, typeof(T)), typeof(T)))
				.OfType<T>()
				.Where(asset => asset != null)
				.ToArray();
		}

		/// <summary>The file's asset, loaded once (again after it is destroyed).</summary>
		private static Object LoadFile(string file, Type type)
		{
			bool asText = type == typeof(TextAsset) || !string.Equals(Path.GetExtension(file), ".json", StringComparison.OrdinalIgnoreCase);
			string key = (asText ? "text:" : "asset:") + file;
			Object asset;
			if (_loaded.TryGetValue(key, out asset) && asset != null)
			{
				return asset;
			}
			string name = Path.GetFileNameWithoutExtension(file);
			if (asText)
			{
				asset = new TextAsset(File.ReadAllBytes(file));
				asset.name = name;
			}
			else
			{
				try
				{
					JObject entry = SerializedData.Parse(File.ReadAllText(file)) as JObject;
					asset = entry == null ? null : ContentLoader.CreateAsset(entry, name, type, Load);
				}
				catch (Exception e)
				{
					Debug.LogError("Resources: " + file + ": " + e.Message);
					asset = null;
				}
			}
			_loaded[key] = asset;
			return asset;
		}
	}
}
