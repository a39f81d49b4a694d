using CYNOVIA.AssetBundles;
using SyneMex.AssetBundles.Bundles;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Loads the slot bundles' manifest (the one the config names) that every slot download needs.
	/// A failed load stays not done (the bundle loader logs the error).
	/// </summary>
	public class LoadSlotsManifestTrackable : BundleTrackable
	{
		private readonly string _manifestName;

		public LoadSlotsManifestTrackable(string manifestName)
		{
			_manifestName = manifestName;
		}

		protected override BaseBundle Load()
		{
			return AssetBundleManager.LoadSlotsManifest(_manifestName, OnLoaded);
		}
	}
}
