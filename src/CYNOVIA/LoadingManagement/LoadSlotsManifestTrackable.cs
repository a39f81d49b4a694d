using CYNOVIA.AssetBundles;
using SyneMex.AssetBundles.Bundles;
using SyneMex.LoadingManagement;
using UnityEngine;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Loads the slot bundles' manifest (the one the config names) that every slot download needs.
	/// A failed load stays not done (the bundle loader logs the error).
	/// </summary>
	public class LoadSlotsManifestTrackable : ILoadingTrackable
	{
		private readonly string _manifestName;

		private BaseBundle _bundle;
		private bool _isDone;

		public LoadSlotsManifestTrackable(string manifestName)
		{
			_manifestName = manifestName;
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
			_bundle = AssetBundleManager.LoadSlotsManifest(_manifestName, OnLoaded);
		}

		private void OnLoaded(AssetBundle bundle)
		{
			_isDone = true;
		}
	}
}
