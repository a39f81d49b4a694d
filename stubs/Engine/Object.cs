// Stand-in for Unity's UnityEngine.Object and ScriptableObject (engine stand-in; Unity cannot run here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		private static int _nextInstanceId = 1;
		private readonly int _instanceId = _nextInstanceId++;
		private string _name = string.Empty;

		internal bool _destroyed;

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		public int GetInstanceID()
		{
			return _instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other) || (other == null && _destroyed);
		}

		public override int GetHashCode()
		{
			return _instanceId;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a._destroyed;
			bool bNull = ReferenceEquals(b, null) || b._destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o._destroyed;
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (obj)
			{
				EngineLoop.ScheduleDestroy(obj, t);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj)
			{
				EngineLoop.DestroyNow(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// A child's object moves its whole root hierarchy out of scene unloading here, whereas
			// Unity applies DontDestroyOnLoad only to root objects or their components and leaves
			// a child where it is, with a warning.
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				go.transform.root.gameObject._sceneId = SceneRegistry.DontDestroyOnLoadSceneId;
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineLoop.AllObjects)
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				found.AddRange(go.Components.Where(c => type.IsInstanceOfType(c)));
			}
			return found.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			// The worldPositionStays argument is ignored, so the copy is always placed relative to
			// the parent, whereas Unity with true keeps the original's world position.
			return (T)Instantiate((Object)original, parent);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return Instantiate<T>(original, position, rotation, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T copy = (T)Instantiate((Object)original, parent);
			Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return copy;
		}

		public static Object Instantiate(Object original)
		{
			return Instantiate(original, null);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			if (!original)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceObject == null)
			{
				Object asset = (Object)Cloner.CreateLike(original);
				Cloner.CopySerializedFields(original, asset, new Dictionary<Object, Object>());
				asset.name = original.name + "(Clone)";
				return asset;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = Cloner.CloneHierarchy(sourceObject, map);
			copy.name = sourceObject.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map.ToList())
			{
				if (pair.Key is Component)
				{
					Cloner.CopySerializedFields(pair.Key, pair.Value, map);
				}
			}
			copy.transform.SetParent(parent, false);
			if (parent == null)
			{
				copy._sceneId = SceneRegistry.ActiveSceneId;
			}
			copy.RegisterHierarchy();
			if (copy.activeInHierarchy)
			{
				copy.ActivateHierarchy();
			}
			return map[original];
		}
	}

	/// <summary>Copies objects as Unity's serializer does: serialized fields only, references inside a copied hierarchy remapped.</summary>
	public static class Cloner
	{
		internal static object CreateLike(object original)
		{
			return CreateOfType(original.GetType());
		}

		/// <summary>A new object of the type, its field initialisers run where it has a parameterless constructor.</summary>
		public static object CreateOfType(Type type)
		{
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
		}

		internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, false);
			copy._activeSelf = source._activeSelf;
			copy.layer = source.layer;
			copy.tag = source.tag;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.CopyPose(source.transform);
			foreach (Component component in source.Components)
			{
				if (component is Transform)
				{
					continue;
				}
				Component clone = (Component)CreateLike(component);
				copy.AttachComponent(clone);
				if (component is Behaviour behaviour)
				{
					((Behaviour)clone)._enabled = behaviour._enabled;
				}
				map[component] = clone;
			}
			foreach (Transform child in source.transform.Children)
			{
				GameObject childCopy = CloneHierarchy(child.gameObject, map);
				childCopy.transform.SetParentRaw(copy.transform);
			}
			return copy;
		}

		/// <summary>All the fields Unity would serialize on a type, base classes included.</summary>
		public static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (IsSerialized(field))
					{
						yield return field;
					}
				}
			}
		}

		public static bool IsSerialized(FieldInfo field)
		{
			if (field.IsStatic || field.IsInitOnly || field.IsNotSerialized || field.IsDefined(typeof(NonSerializedAttribute)))
			{
				return false;
			}
			if (!field.IsPublic && !field.IsDefined(typeof(SerializeField)))
			{
				return false;
			}
			return IsSerializableType(field.FieldType);
		}

		public static bool IsSerializableType(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			// An array or list whose elements are themselves arrays or lists passes these checks
			// here, but Unity's serializer does not serialize such nested collections.
			if (type.IsArray)
			{
				return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializableType(type.GetGenericArguments()[0]);
			}
			if (type.IsGenericType || typeof(Delegate).IsAssignableFrom(type))
			{
				return false;
			}
			return type.IsSerializable || type.Namespace == "UnityEngine";
		}

		internal static void CopySerializedFields(object source, object target, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo field in SerializedFields(source.GetType()))
			{
				field.SetValue(target, CloneValue(field.GetValue(source), map));
			}
		}

		private static object CloneValue(object value, Dictionary<Object, Object> map)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
			{
				return value;
			}
			if (value is Object unityObject)
			{
				Object mapped;
				return map.TryGetValue(unityObject, out mapped) ? mapped : value;
			}
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CloneValue(array.GetValue(i), map), i);
				}
				return copy;
			}
			if (value is IList list)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
				{
					copy.Add(CloneValue(item, map));
				}
				return copy;
			}
			// a project's [Serializable] struct is copied field by field too (its references remapped), as Unity does
			if (value.GetType().IsValueType && (value.GetType().Namespace == "UnityEngine" || !value.GetType().IsSerializable))
			{
				return value;
			}
			object clone = CreateLike(value);
			CopySerializedFields(value, clone, map);
			return clone;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject instance = (ScriptableObject)Cloner.CreateOfType(type);
			// The instance is named after its type here, whereas Unity's CreateInstance leaves the
			// name empty.
			instance.name = type.Name;
			EngineLoop.SendMessage(instance, "Awake");
			EngineLoop.SendMessage(instance, "OnEnable");
			return instance;
		}
	}
}
