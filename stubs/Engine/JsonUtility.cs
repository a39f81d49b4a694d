// Stand-in for Unity's UnityEngine.JsonUtility and ISerializationCallbackReceiver (engine stand-in; Unity cannot run here).
// Unity's rules: public or [SerializeField] fields only, no properties, no dictionaries, custom classes only when
// [Serializable] (and then never left null), arrays and List<>; UnityEngine.Object references are not read. Newtonsoft.Json does the parsing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	public static class JsonUtility
	{
		public static T FromJson<T>(string json)
		{
			JObject data = SerializedData.ParseObject(json);
			if (data == null)
			{
				return default(T);
			}
			object target = Cloner.CreateOfType(typeof(T));
			SerializedData.Fill(target, data, null);
			return (T)target;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			JObject data = SerializedData.ParseObject(json);
			if (data != null && objectToOverwrite != null)
			{
				SerializedData.Fill(objectToOverwrite, data, null);
			}
		}

		public static string ToJson(object obj)
		{
			return ToJson(obj, false);
		}

		public static string ToJson(object obj, bool prettyPrint)
		{
			return obj == null ? string.Empty : SerializedData.Write(obj).ToString(prettyPrint ? Formatting.Indented : Formatting.None);
		}
	}

	/// <summary>Reads a UnityEngine.Object reference written in content; answers false to leave the field as it is.</summary>
	internal delegate bool ObjectReferenceReader(JToken token, Type type, out Object value);

	/// <summary>Unity's serialized form of an object's fields, read from and written to JSON; shared by JsonUtility and the content loader.</summary>
	internal static class SerializedData
	{
		private const int MaxDepth = 10;
		private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
		private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<string>> _noneFields = new System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<string>>();

		/// <summary>Whether content wrote the object reference field as null (Unity's "None"), which then gets no placeholder.</summary>
		public static bool IsNone(object target, FieldInfo field)
		{
			HashSet<string> names;
			return _noneFields.TryGetValue(target, out names) && names.Contains(field.Name);
		}

		/// <summary>Parses JSON text as Unity does (dates stay strings); null for empty text.</summary>
		public static JToken Parse(string json)
		{
			if (string.IsNullOrWhiteSpace(json))
			{
				return null;
			}
			try
			{
				using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
				{
					return JToken.Load(reader);
				}
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}

		public static JObject ParseObject(string json)
		{
			JToken token = Parse(json);
			if (token != null && !(token is JObject))
			{
				throw new ArgumentException("JSON must represent an object type.");
			}
			return (JObject)token;
		}

		/// <summary>The fields Unity serializes on a type (see Cloner.IsSerialized), of the kinds Unity can write.</summary>
		public static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] fields;
			if (!_fields.TryGetValue(type, out fields))
			{
				fields = Cloner.SerializedFields(type).Where(f => IsSupported(f.FieldType)).ToArray();
				_fields[type] = fields;
			}
			return fields;
		}

		private static bool IsSupported(Type type)
		{
			Type element = ElementType(type);
			if (element != null)
			{
				return IsSupported(element);
			}
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			return !type.IsInterface && !type.IsAbstract && type != typeof(object) && type.Assembly != typeof(object).Assembly;
		}

		/// <summary>The element type of an array or List&lt;T&gt;; null for other types.</summary>
		public static Type ElementType(Type type)
		{
			if (type.IsArray)
			{
				return type.GetElementType();
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return type.GetGenericArguments()[0];
			}
			return null;
		}

		/// <summary>Whether values of the type are a class or struct whose own fields are serialized.</summary>
		public static bool IsComposite(Type type)
		{
			return !type.IsPrimitive && !type.IsEnum && type != typeof(string) && ElementType(type) == null && !typeof(Object).IsAssignableFrom(type);
		}

		/// <summary>Sets the target's serialized fields that the JSON names; other fields keep their values.
		/// With a reference reader (content), engine objects may also be set through public properties.</summary>
		public static void Fill(object target, JObject data, ObjectReferenceReader references)
		{
			Fill(target, data, references, 0);
		}

		private static void Fill(object target, JObject data, ObjectReferenceReader references, int depth)
		{
			Type type = target.GetType();
			FieldInfo[] fields = Fields(type);
			foreach (JProperty property in data.Properties())
			{
				FieldInfo field = fields.FirstOrDefault(f => f.Name == property.Name);
				object value;
				if (field != null)
				{
					if (references != null && property.Value.Type == JTokenType.Null && typeof(Object).IsAssignableFrom(field.FieldType))
					{
						_noneFields.GetOrCreateValue(target).Add(field.Name);
					}
					if (TryRead(property.Value, field.FieldType, field.GetValue(target), references, depth, out value))
					{
						field.SetValue(target, value);
					}
				}
				else if (references != null && type.Assembly == typeof(Object).Assembly)
				{
					PropertyInfo settable = type.GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Public);
					if (settable != null && settable.CanWrite && TryRead(property.Value, settable.PropertyType, null, references, depth, out value))
					{
						settable.SetValue(target, value);
					}
				}
			}
			// Unity's serializer leaves no field of a serializable class null: it creates the nested objects that the JSON does not name.
			foreach (FieldInfo nested in fields.Where(f => IsComposite(f.FieldType) && f.GetValue(target) == null))
			{
				object value;
				if (TryRead(new JObject(), nested.FieldType, null, references, depth, out value))
				{
					nested.SetValue(target, value);
				}
			}
			if (references != null && target is ISerializationCallbackReceiver)
			{
				// Content is read as Unity's serializer does: arrays and lists are never null when the callback runs.
				foreach (FieldInfo empty in fields.Where(f => ElementType(f.FieldType) != null && f.GetValue(target) == null))
				{
					empty.SetValue(target, empty.FieldType.IsArray ? Array.CreateInstance(ElementType(empty.FieldType), 0) : Activator.CreateInstance(empty.FieldType));
				}
			}
			(target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		}

		private static bool TryRead(JToken token, Type type, object existing, ObjectReferenceReader references, int depth, out object value)
		{
			value = null;
			if (typeof(Object).IsAssignableFrom(type))
			{
				Object reference = null;
				bool read = references != null && references(token, type, out reference);
				value = reference;
				return read;
			}
			if (depth > MaxDepth)
			{
				return false;
			}
			Type element = ElementType(type);
			if (element != null)
			{
				JArray array = token as JArray ?? new JArray();
				IList items = type.IsArray ? Array.CreateInstance(element, array.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < array.Count; i++)
				{
					object item;
					TryRead(array[i], element, null, references, depth + 1, out item);
					if (type.IsArray)
					{
						items[i] = item;
					}
					else
					{
						items.Add(item);
					}
				}
				value = items;
				return true;
			}
			if (!IsComposite(type))
			{
				if (token.Type == JTokenType.Null)
				{
					return !type.IsValueType;
				}
				try
				{
					value = token.ToObject(type);
					return true;
				}
				catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
				{
					return false;
				}
			}
			object composite = existing ?? Cloner.CreateOfType(type);
			Fill(composite, token as JObject ?? new JObject(), references, depth + 1);
			value = composite;
			return true;
		}

		/// <summary>The object's serialized fields as JSON, as Unity writes them (engine objects as their instance id).</summary>
		public static JObject Write(object source)
		{
			return Write(source, 0);
		}

		private static JObject Write(object source, int depth)
		{
			(source as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			JObject data = new JObject();
			foreach (FieldInfo field in Fields(source.GetType()))
			{
				JToken token = WriteValue(field.GetValue(source), field.FieldType, depth);
				if (token != null)
				{
					data[field.Name] = token;
				}
			}
			return data;
		}

		private static JToken WriteValue(object value, Type type, int depth)
		{
			if (typeof(Object).IsAssignableFrom(type))
			{
				Object reference = value as Object;
				return new JObject { ["instanceID"] = reference ? reference.GetInstanceID() : 0 };
			}
			if (depth > MaxDepth)
			{
				return null;
			}
			Type element = ElementType(type);
			if (element != null)
			{
				JArray array = new JArray();
				foreach (object item in (IEnumerable)value ?? new object[0])
				{
					array.Add(WriteValue(item, element, depth + 1) ?? JValue.CreateNull());
				}
				return array;
			}
			if (type == typeof(string))
			{
				return new JValue((string)value ?? string.Empty);
			}
			if (!IsComposite(type))
			{
				return type.IsEnum ? new JValue(Convert.ToInt64(value)) : new JValue(value);
			}
			return Write(value ?? Cloner.CreateOfType(type), depth + 1);
		}
	}
}
