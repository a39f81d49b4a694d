using CYNOVIA.AssetBundles;
using SyneMex.AssetBundles.Bundles;
using SyneMex.LoadingManagement;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Downloads one of a slot's asset bundles (named as the slot lists it, e.g. <c>Name.unity3d</c>) to the slot cache, where the slot framework loads it from;
	/// done when the bundle is (a download-only bundle holds no reference in the loader, which calls no completion for it).
	/// A failed load stays not done (the bundle loader logs the error).
	/// </summary>
	public class DownloadSlotAssetBundleTrackable : ILoadingTrackable
	{
		private readonly string _assetBundleName;

		private BaseBundle _bundle;

		public DownloadSlotAssetBundleTrackable(string assetBundleName)
		{
			_assetBundleName = assetBundleName;
		}

		public bool isDone
		{
			get { return _bundle != null && _bundle.isDone; }
		}

		public float progress
		{
			get { return _bundle != null ? _bundle.progress : 0f; }
		}

		public uint weight { get; set; }

		public void StartLoad()
		{
			_bundle = AssetBundleManager.DownloadSlotsAssetBundle(AssetBundleManager.GetSlotsAssetBundleFileName(_assetBundleName));
		}
	}
}
