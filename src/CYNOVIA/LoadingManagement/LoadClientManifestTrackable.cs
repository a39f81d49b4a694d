using CYNOVIA.AssetBundles;
using SyneMex.AssetBundles.Bundles;
using SyneMex.LoadingManagement;
using UnityEngine;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Loads the client bundles' manifest (the one the config names) that every client bundle load needs.
	/// A failed load stays not done (the bundle loader logs the error).
	/// </summary>
	public class LoadClientManifestTrackable : ILoadingTrackable
	{
		private readonly string _manifestName;

		private BaseBundle _bundle;
		private bool _isDone;

		public LoadClientManifestTrackable(string manifestName)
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
			_bundle = AssetBundleManager.LoadClientManifest(_manifestName, OnLoaded);
		}

		private void OnLoaded(AssetBundle bundle)
		{
			_isDone = true;
		}
	}
}
