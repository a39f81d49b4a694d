// Stand-in for Unity's UnityEngine.PlayerPrefs (engine stand-in; Unity cannot run here): kept in
// Application.persistentDataPath/PlayerPrefs.json, written on every change.
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private const string FileName = "PlayerPrefs.json";

		private static string _path;
		private static JObject _values;

		/// <summary>The values of the current persistentDataPath, read again when that folder changes.</summary>
		private static JObject Values
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, FileName);
				if (path != _path)
				{
					_path = path;
					_values = File.Exists(path) ? (SerializedData.Parse(File.ReadAllText(path)) as JObject ?? new JObject()) : new JObject();
				}
				return _values;
			}
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			JToken value = Values[key];
			return value != null && value.Type == JTokenType.Integer ? (int)value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Set(key, new JValue(value));
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			JToken value = Values[key];
			return value != null && value.Type == JTokenType.Float ? (float)value : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, new JValue((double)value));
		}

		public static string GetString(string key)
		{
			return GetString(key, string.Empty);
		}

		public static string GetString(string key, string defaultValue)
		{
			JToken value = Values[key];
			return value != null && value.Type == JTokenType.String ? (string)value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Set(key, new JValue(value ?? string.Empty));
		}

		public static bool HasKey(string key)
		{
			return Values[key] != null;
		}

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
			{
				Save();
			}
		}

		public static void DeleteAll()
		{
			Values.RemoveAll();
			Save();
		}

		public static void Save()
		{
			File.WriteAllText(Path.Combine(Application.persistentDataPath, FileName), Values.ToString());
		}

		private static void Set(string key, JToken value)
		{
			Values[key] = value;
			Save();
		}
	}
}
