using CYNOVIA.AssetBundles;
using SyneMex.AssetBundles.Bundles;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Downloads one of a slot's asset bundles (named as the slot lists it, e.g. <c>Name.unity3d</c>) to the slot cache, where the slot framework loads it from;
	/// done when the bundle is (a download-only bundle holds no reference in the loader, which calls no completion for it).
	/// A failed load stays not done (the bundle loader logs the error).
	/// </summary>
	public class DownloadSlotAssetBundleTrackable : BundleTrackable
	{
		private readonly string _assetBundleName;

		public DownloadSlotAssetBundleTrackable(string assetBundleName)
		{
			_assetBundleName = assetBundleName;
		}

		public override bool isDone
		{
			get { return Bundle != null && Bundle.isDone; }
		}

		protected override BaseBundle Load()
		{
			return AssetBundleManager.DownloadSlotsAssetBundle(AssetBundleManager.GetSlotsAssetBundleFileName(_assetBundleName));
		}
	}
}
