using UnityEngine;

namespace SyneMex.Utils
{
	/// <summary>
	/// Reads values from INI text: "[Section]" lines open a section, "key=value" lines hold values (the value is
	/// everything after the first '='), and lines starting with ';' or '#' are comments.
	/// </summary>
	public static class INIParser
	{
		/// <summary>
		/// Reads a value from the INI TextAsset at the Resources path; the default when the file, section or key is missing.
		/// </summary>
		public static string ReadValueFromResources(string path, string section, string key, string defaultValue = "")
		{
			TextAsset textAsset = Resources.Load<TextAsset>(path);
			if (textAsset == null)
			{
				Debug.LogWarningFormat("[INIParser] No INI file in Resources at {0}", path);
				return defaultValue;
			}
			return ReadValue(textAsset.text, section, key, defaultValue);
		}

		/// <summary>
		/// Reads a value from INI text; the default when the section or key is missing.
		/// </summary>
		private static string ReadValue(string iniText, string section, string key, string defaultValue)
		{
			string currentSection = null;
			string[] lines = iniText.Split('\n');
			foreach (string rawLine in lines)
			{
				string line = rawLine.Trim();
				if (line.Length == 0 || line[0] == ';' || line[0] == '#')
				{
					continue;
				}

				if (line[0] == '[' && line[line.Length - 1] == ']')
				{
					currentSection = line.Substring(1, line.Length - 2).Trim();
					continue;
				}

				if (currentSection != section)
				{
					continue;
				}

				int separator = line.IndexOf('=');
				if (separator > 0 && line.Substring(0, separator).Trim() == key)
				{
					return line.Substring(separator + 1).Trim();
				}
			}
			return defaultValue;
		}
	}
}
