using System;
using CYNOVIA.AssetBundles;
using SyneMex.AssetBundles.Bundles;
using SyneMex.LoadingManagement;
using UnityEngine;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Loads one client asset bundle (and its dependencies) through the <see cref="AssetBundleManager"/>;
	/// done when the bundle is loaded. A failed load stays not done and hands the error to the error callback.
	/// </summary>
	public class LoadClientAssetBundleTrackable : ILoadingTrackable
	{
		private readonly string _bundleName;
		private readonly Action<AssetBundle> _onComplete;
		private readonly Action<string> _onError;

		private BaseBundle _bundle;
		private bool _isDone;

		public LoadClientAssetBundleTrackable(string bundleName, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			_bundleName = bundleName;
			_onComplete = onComplete;
			_onError = onError;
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
			_bundle = AssetBundleManager.LoadClientAssetBundle(_bundleName, OnLoaded, OnError);
		}

		private void OnLoaded(AssetBundle bundle)
		{
			_isDone = true;

			if(_onComplete != null)
			{
				_onComplete(bundle);
			}
		}

		private void OnError(string error)
		{
			if(_onError != null)
			{
				_onError(error);
			}
		}
	}
}
