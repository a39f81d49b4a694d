using CYNOVIA.AssetBundles;
using SyneMex.AssetBundles.Bundles;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Downloads one of a slot's loose assets (a file that is not a bundle, e.g. a movie) to the slot cache.
	/// A failed load stays not done (the bundle loader logs the error).
	/// </summary>
	public class DownloadSlotLooseAssetTrackable : BundleTrackable
	{
		private readonly string _assetName;

		public DownloadSlotLooseAssetTrackable(string assetName)
		{
			_assetName = assetName;
		}

		protected override BaseBundle Load()
		{
			return AssetBundleManager.DownloadSlotsLooseAsset(_assetName, OnLoaded);
		}
	}
}
