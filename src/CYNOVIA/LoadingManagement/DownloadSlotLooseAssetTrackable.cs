using CYNOVIA.AssetBundles;
using SyneMex.AssetBundles.Bundles;
using SyneMex.LoadingManagement;
using UnityEngine;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Downloads one of a slot's loose assets (a file that is not a bundle, e.g. a movie) to the slot cache.
	/// A failed load stays not done (the bundle loader logs the error).
	/// </summary>
	public class DownloadSlotLooseAssetTrackable : ILoadingTrackable
	{
		private readonly string _assetName;

		private BaseBundle _bundle;
		private bool _isDone;

		public DownloadSlotLooseAssetTrackable(string assetName)
		{
			_assetName = assetName;
		}

		public bool isDone
		{
			get { return _isDone; }
		}

		public float progress
		{
			get { return _isDone ? 1f : _bundle != null ? _bundle.progress : 0f; }
		}

		public uint weight { get; set; }

		public void StartLoad()
		{
			_bundle = AssetBundleManager.DownloadSlotsLooseAsset(_assetName, OnLoaded);
		}

		private void OnLoaded(AssetBundle bundle)
		{
			_isDone = true;
		}
	}
}
