// Stand-in for Unity's asset deserialization (engine stand-in; Unity cannot run here): builds the assets, prefabs and
// scenes that Resources files, asset bundles and the host's built-in scenes describe in the stand-in's JSON form.
// Null references to engine objects are filled with blank placeholders (unless written as
// null: Unity's "None"); art is always blank.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	/// <summary>Finds another asset by name for a {"$asset": name} reference (the same bundle's, or Resources').</summary>
	internal delegate Object AssetLookup(string name, Type type);

	internal static class ContentLoader
	{
		public const string GameObjectType = "GameObject";
		public const string SceneType = "Scene";

		private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

		/// <summary>A type named in content: a full name (assembly-qualified or not), or a short name of an engine type or of any loaded type.</summary>
		public static Type ResolveType(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			Type type;
			if (_types.TryGetValue(name, out type))
			{
				return type;
			}
			type = Type.GetType(name, false);
			if (type == null)
			{
				string shortName = name.Split(',')[0].Trim();
				List<Type> all = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(LoadableTypes).ToList();
				type = all.FirstOrDefault(t => t.FullName == shortName)
					?? all.FirstOrDefault(t => t.Name == shortName && t.Assembly == typeof(Object).Assembly)
					?? all.FirstOrDefault(t => t.Name == shortName && typeof(Object).IsAssignableFrom(t));
			}
			if (type != null)
			{
				_types[name] = type;
			}
			return type;
		}

		private static IEnumerable<Type> LoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null);
			}
		}

		/// <summary>Whether the entry describes a scene rather than an asset.</summary>
		public static bool IsScene(JObject entry)
		{
			return (string)entry["type"] == SceneType;
		}

		/// <summary>Creates the asset that an entry describes: a prefab (a GameObject in no scene), a data asset, art or text.
		/// The type defaults to <paramref name="defaultType"/> when the entry names none.</summary>
		public static Object CreateAsset(JObject entry, string defaultName, Type defaultType, AssetLookup assets)
		{
			string typeName = (string)entry["type"];
			Type type = typeName == null ? defaultType : ResolveType(typeName);
			if (typeName == GameObjectType || (type != null && typeof(Component).IsAssignableFrom(type)) || (type == null && entry["components"] != null))
			{
				return BuildPrefab(entry, assets);
			}
			if (type == null || type == typeof(Object) || !typeof(Object).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("Content: unknown asset type '" + typeName + "' for '" + ((string)entry["name"] ?? defaultName) + "'");
				return null;
			}
			Object asset;
			if (type == typeof(TextAsset))
			{
				asset = new TextAsset(System.Text.Encoding.UTF8.GetBytes((string)entry["text"] ?? string.Empty));
			}
			else
			{
				asset = (Object)Cloner.CreateOfType(type);
			}
			asset.name = (string)entry["name"] ?? defaultName;
			Build build = new Build(assets, false);
			if (entry["fields"] is JObject fields)
			{
				SerializedData.Fill(asset, fields, build.ReadReference);
			}
			FillPlaceholders(asset, null, true, 0);
			if (asset is ScriptableObject)
			{
				EngineLoop.SendMessage(asset, "Awake");
				EngineLoop.SendMessage(asset, "OnEnable");
			}
			return asset;
		}

		/// <summary>Builds a prefab: a GameObject hierarchy that is in no scene and gets no messages until instantiated.</summary>
		public static GameObject BuildPrefab(JObject entry, AssetLookup assets)
		{
			Build build = new Build(assets, false);
			GameObject root = build.Add(entry);
			build.Finish();
			return root;
		}

		/// <summary>Builds a scene's root objects ({"objects": [entries]}), not yet in the world.</summary>
		public static List<GameObject> BuildScene(JObject entry, AssetLookup assets)
		{
			Build build = new Build(assets, true);
			foreach (JObject objectEntry in (entry["objects"] as JArray ?? new JArray()).OfType<JObject>())
			{
				build.Add(objectEntry);
			}
			build.Finish();
			return build.Roots;
		}

		/// <summary>The asset as the type asked for: a prefab gives its root's component for a component type; null when it is not one.</summary>
		public static Object AsType(Object asset, Type type)
		{
			if (asset == null)
			{
				return null;
			}
			if (type.IsInstanceOfType(asset))
			{
				return asset;
			}
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
			{
				return go.GetComponent(type);
			}
			return null;
		}

		/// <summary>One hierarchy being built: its objects first, then the components' fields (references may point anywhere in it), then placeholders.</summary>
		private sealed class Build
		{
			private readonly AssetLookup _assets;
			private readonly bool _isScene;
			private readonly List<KeyValuePair<Component, JObject>> _fills = new List<KeyValuePair<Component, JObject>>();

			public readonly List<GameObject> Roots = new List<GameObject>();

			public Build(AssetLookup assets, bool isScene)
			{
				_assets = assets;
				_isScene = isScene;
			}

			public GameObject Add(JObject entry)
			{
				GameObject root = CreateObject(entry, null);
				Roots.Add(root);
				return root;
			}

			private GameObject CreateObject(JObject entry, Transform parent)
			{
				GameObject go = new GameObject((string)entry["name"] ?? "GameObject", false);
				go._activeSelf = (bool?)entry["active"] ?? true;
				go.tag = (string)entry["tag"] ?? go.tag;
				go.layer = (int?)entry["layer"] ?? 0;
				if (parent != null)
				{
					go.transform.SetParentRaw(parent);
				}
				foreach (JObject componentEntry in (entry["components"] as JArray ?? new JArray()).OfType<JObject>())
				{
					string typeName = (string)componentEntry["type"];
					Type type = ResolveType(typeName);
					if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
					{
						Debug.LogError("Content: unknown component type '" + typeName + "' on '" + go.name + "'");
						continue;
					}
					Component component = typeof(Transform).IsAssignableFrom(type) ? go.transform : (Component)Cloner.CreateOfType(type);
					if (component != go.transform)
					{
						go.AttachComponent(component);
					}
					if (component is Behaviour behaviour)
					{
						behaviour._enabled = (bool?)componentEntry["enabled"] ?? true;
					}
					_fills.Add(new KeyValuePair<Component, JObject>(component, componentEntry["fields"] as JObject ?? new JObject()));
				}
				foreach (JObject childEntry in (entry["children"] as JArray ?? new JArray()).OfType<JObject>())
				{
					CreateObject(childEntry, go.transform);
				}
				return go;
			}

			public void Finish()
			{
				foreach (KeyValuePair<Component, JObject> fill in _fills)
				{
					SerializedData.Fill(fill.Key, fill.Value, ReadReference);
				}
				foreach (KeyValuePair<Component, JObject> fill in _fills)
				{
					FillPlaceholders(fill.Key, fill.Key.gameObject, true, 0);
				}
			}

			/// <summary>Reads {"$ref": path, "component": type}, {"$asset": name}, {"$prefab": entry}, or a name (art: a blank one so named).</summary>
			public bool ReadReference(JToken token, Type type, out Object value)
			{
				value = null;
				if (token.Type == JTokenType.Null)
				{
					return true;
				}
				if (token.Type == JTokenType.String)
				{
					string assetName = (string)token;
					value = _assets?.Invoke(assetName, type) ?? (IsArt(type) ? CreateBlank(type, assetName) : null);
					return value != null;
				}
				JObject reference = token as JObject;
				if (reference == null)
				{
					return false;
				}
				if (reference["$ref"] != null)
				{
					GameObject target = Find((string)reference["$ref"]);
					Type wanted = ResolveType((string)reference["component"]) ?? type;
					value = target == null ? null : wanted == typeof(GameObject) || wanted == typeof(Object) ? target : AsType(target, wanted);
					Warn(value, "$ref " + reference["$ref"], type);
				}
				else if (reference["$asset"] != null)
				{
					value = _assets?.Invoke((string)reference["$asset"], type);
					Warn(value, "$asset " + reference["$asset"], type);
				}
				else if (reference["$prefab"] is JObject prefab)
				{
					value = AsType(BuildPrefab(prefab, _assets), type);
					Warn(value, "$prefab", type);
				}
				return value != null;
			}

			private static void Warn(Object value, string reference, Type type)
			{
				if (value == null)
				{
					Debug.LogWarning("Content: " + reference + " gives no " + type.Name);
				}
			}

			/// <summary>An object by path: in a prefab from its root ("" is the root), in a scene starting with a root's name.</summary>
			private GameObject Find(string path)
			{
				path = path ?? string.Empty;
				if (!_isScene)
				{
					return path.Length == 0 ? Roots[0] : Roots[0].transform.Find(path)?.gameObject;
				}
				string[] parts = path.Split(new[] { '/' }, 2);
				GameObject root = Roots.FirstOrDefault(r => r.name == parts[0]);
				return root == null || parts.Length == 1 ? root : root.transform.Find(parts[1])?.gameObject;
			}
		}

		/// <summary>Art and other engine objects that are not in a hierarchy (sprites, textures, clips, materials, meshes...).</summary>
		private static bool IsArt(Type type)
		{
			return type.Assembly == typeof(Object).Assembly && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject);
		}

		/// <summary>Fills each null serialized reference to an engine object with a blank one (component and GameObject references
		/// only when <paramref name="hierarchyRefs"/>: a new child of the owner, or a lone object for a data asset), null arrays and
		/// lists with empty ones, and null serializable objects with new ones, as Unity's serializer never leaves them null.</summary>
		private static void FillPlaceholders(object target, GameObject owner, bool hierarchyRefs, int depth)
		{
			if (depth > 7)
			{
				return;
			}
			foreach (FieldInfo field in SerializedData.Fields(target.GetType()))
			{
				Type type = field.FieldType;
				object value = field.GetValue(target);
				if (typeof(Object).IsAssignableFrom(type))
				{
					if (ReferenceEquals(value, null) && !field.IsDefined(typeof(HideInInspector)) && !SerializedData.IsNone(target, field))
					{
						field.SetValue(target, CreatePlaceholder(type, field.Name, owner, hierarchyRefs));
					}
					continue;
				}
				Type element = SerializedData.ElementType(type);
				if (element != null)
				{
					if (value == null)
					{
						value = type.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(type);
						field.SetValue(target, value);
					}
					else if (SerializedData.IsComposite(element))
					{
						foreach (object item in (System.Collections.IEnumerable)value)
						{
							if (item != null && !element.IsValueType)
							{
								FillPlaceholders(item, owner, hierarchyRefs, depth + 1);
							}
						}
					}
				}
				else if (SerializedData.IsComposite(type))
				{
					value = value ?? Cloner.CreateOfType(type);
					FillPlaceholders(value, owner, hierarchyRefs, depth + 1);
					field.SetValue(target, value);
				}
			}
		}

		private static Object CreatePlaceholder(Type type, string name, GameObject owner, bool hierarchyRefs)
		{
			if (type.Assembly != typeof(Object).Assembly || type == typeof(Object))
			{
				return null;
			}
			if (IsArt(type))
			{
				return CreateBlank(type, name);
			}
			if (!hierarchyRefs)
			{
				return null;
			}
			Type concrete = Concrete(type);
			if (concrete == null)
			{
				return null;
			}
			GameObject go = new GameObject(name, false);
			if (owner != null)
			{
				go.transform.SetParentRaw(owner.transform);
			}
			if (concrete == typeof(GameObject))
			{
				return go;
			}
			if (typeof(Transform).IsAssignableFrom(concrete))
			{
				return go.transform;
			}
			Component component = (Component)Cloner.CreateOfType(concrete);
			go.AttachComponent(component);
			FillPlaceholders(component, go, false, 0);
			return component;
		}

		private static Object CreateBlank(Type type, string name)
		{
			Type concrete = Concrete(type);
			if (concrete == null || concrete == typeof(ScriptableObject))
			{
				return null;
			}
			Object blank = (Object)Cloner.CreateOfType(concrete);
			blank.name = name;
			FillPlaceholders(blank, null, false, 0);
			return blank;
		}

		/// <summary>The type itself, or for an abstract engine type its nearest concrete engine subtype.</summary>
		private static Type Concrete(Type type)
		{
			if (!type.IsAbstract)
			{
				return type;
			}
			return LoadableTypes(typeof(Object).Assembly)
				.Where(t => !t.IsAbstract && type.IsAssignableFrom(t))
				.OrderBy(t => Depth(t))
				.ThenBy(t => t.Name, StringComparer.Ordinal)
				.FirstOrDefault();
		}

		private static int Depth(Type type)
		{
			int depth = 0;
			for (Type t = type; t != null; t = t.BaseType)
			{
				depth++;
			}
			return depth;
		}
	}
}
