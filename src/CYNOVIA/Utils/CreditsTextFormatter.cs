using UnityEngine;
using CYNOVIA.AssetBundles;

namespace CYNOVIA.Utils
{
	/// <summary>
	/// Holds the credits text settings (CreditsTextData) of the common bundle once it is loaded.
	/// </summary>
	public static class CreditsTextFormatter
	{
		private const string BUNDLE_NAME = "common";
		private const string ASSET_NAME = "CreditsTextData";

		private static CreditsTextData _data;

		/// <summary>
		/// Reads the CreditsTextData asset of the common bundle (the preloader calls it when the bundle has loaded).
		/// </summary>
		public static void Initialize()
		{
			_data = AssetBundleManager.LoadClientAsset<CreditsTextData>(BUNDLE_NAME, ASSET_NAME);
			if (_data == null)
			{
				Debug.LogWarningFormat("[CreditsTextFormatter] No {0} in the {1} bundle", ASSET_NAME, BUNDLE_NAME);
			}
		}
	}
}
