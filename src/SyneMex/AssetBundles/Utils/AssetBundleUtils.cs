/*
 * Maps the running Unity platform to the folder name used for asset bundles, and holds helpers
 * that store booleans in PlayerPrefs as 1 or 0.
 */
using UnityEngine;

namespace SyneMex.AssetBundles.Utils
{
	public static class AssetBundleUtils
	{
		public const string AssetBundlesOutputPath = "AssetBundles";

		public static string GetPlatformName()
		{
			return GetPlatformNameForAssetBundles( Application.platform );
		}
		private static string GetPlatformNameForAssetBundles( RuntimePlatform platform )
		{
			switch ( platform )
			{
				case RuntimePlatform.Android:
					return "Android";
				case RuntimePlatform.IPhonePlayer:
					return "iOS";
				case RuntimePlatform.WebGLPlayer:
					return "WebGL";
				case RuntimePlatform.WindowsPlayer:
					return "Windows";
				case RuntimePlatform.OSXPlayer:
					return "OSX";
				// Add more build platform for your own.  
				default:
					// Any platform not listed yields null.
					return null;
			}
		}

		private static bool GetPlayerPrefBool( string key,bool defaultValue = false )
		{
			int val = PlayerPrefs.GetInt( key,defaultValue ? 1 : 0 );
			// Any nonzero stored value reads as true.
			return val==0 ? false : true;
		}

		private static void SetPlayerPrefBool( string key,bool value )
		{
			PlayerPrefs.SetInt( key,value ? 1 : 0 );
		}

	}
}
