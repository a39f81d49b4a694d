using System;
using CYNOVIA.AssetBundles;
using SyneMex.AssetBundles.Bundles;
using UnityEngine;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Loads one client asset bundle (and its dependencies) through the <see cref="AssetBundleManager"/>;
	/// done when the bundle is loaded. A failed load stays not done and hands the error to the error callback.
	/// </summary>
	public class LoadClientAssetBundleTrackable : BundleTrackable
	{
		private readonly string _bundleName;
		private readonly Action<AssetBundle> _onComplete;
		private readonly Action<string> _onError;

		public LoadClientAssetBundleTrackable(string bundleName, Action<AssetBundle> onComplete = null, Action<string> onError = null)
		{
			_bundleName = bundleName;
			_onComplete = onComplete;
			_onError = onError;
		}

		protected override BaseBundle Load()
		{
			return AssetBundleManager.LoadClientAssetBundle(_bundleName, OnLoaded, OnError);
		}

		protected override void OnLoaded(AssetBundle bundle)
		{
			base.OnLoaded(bundle);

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
