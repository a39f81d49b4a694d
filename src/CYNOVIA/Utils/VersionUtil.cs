using System;
using UnityEngine;
using SyneMex.Utils;

namespace CYNOVIA.Utils
{
	/// <summary>
	/// Checks for out of date app version on launch.
	/// </summary>
	public static class VersionUtil
	{
		public static string Version
		{
			get { return INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Startup", "version", Application.version); }
		}

		public static string ShortVersion
		{
			get
			{
				var parsedVersion = Application.version.Split ('.');
				return string.Format("{0}.{1}.{2}", parsedVersion[0], parsedVersion[1], parsedVersion[2]);
			}
		}

		public static int CompareVersion(string version)
		{
			var result = 0;

			var shortVersion = ShortVersion;
			if (version != shortVersion)
			{
				var serverVersion = version.Split('.');
				var localVersion = shortVersion.Split('.');

				var minVerLength = Math.Min(serverVersion.Length, localVersion.Length);
				for (var i = 0; i < minVerLength; i++)
				{
					var serverValue = Int32.Parse(serverVersion[i]);
					var localValue = Int32.Parse(localVersion[i]);
					if (serverValue != localValue)
					{
						// Server version has the greater number
						result = 1;

						// Can't be a lower version if the local version has a greater number
						if (serverValue < localValue)
						{
							result = -1;
						}
						break;
					}
				}
			}
			return result;
		}
	}
}
