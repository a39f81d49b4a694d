using CYNOVIA.AssetBundles;
using SyneMex.AssetBundles.Bundles;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Loads the client bundles' manifest (the one the config names) that every client bundle load needs.
	/// A failed load stays not done (the bundle loader logs the error).
	/// </summary>
	public class LoadClientManifestTrackable : BundleTrackable
	{
		private readonly string _manifestName;

		public LoadClientManifestTrackable(string manifestName)
		{
			_manifestName = manifestName;
		}

		protected override BaseBundle Load()
		{
			return AssetBundleManager.LoadClientManifest(_manifestName, OnLoaded);
		}
	}
}
