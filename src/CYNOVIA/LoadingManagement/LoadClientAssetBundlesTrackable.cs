using System;
using System.Collections.Generic;
using CYNOVIA.AssetBundles;
using UnityEngine;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Loads a list of client asset bundles through the <see cref="AssetBundleManager"/>; done (and the complete callback called)
	/// when every one is loaded. An error of any one is handed to the error callback and the list stays not done.
	/// </summary>
	public class LoadClientAssetBundlesTrackable : LoadingTrackable
	{
		private readonly List<string> _bundleNames;
		private readonly Action _onComplete;
		private readonly Action<string> _onError;

		private int _loadedCount;

		public LoadClientAssetBundlesTrackable(List<string> bundleNames, Action onComplete = null, Action<string> onError = null)
		{
			_bundleNames = bundleNames;
			_onComplete = onComplete;
			_onError = onError;
		}

		protected override float OperationProgress
		{
			get { return (float)_loadedCount / _bundleNames.Count; }
		}

		public override void StartLoad()
		{
			if(_bundleNames.Count == 0)
			{
				Complete();
				return;
			}

			foreach(string bundleName in _bundleNames)
			{
				AssetBundleManager.LoadClientAssetBundle(bundleName, OnLoaded, OnError);
			}
		}

		private void OnLoaded(AssetBundle bundle)
		{
			_loadedCount++;

			if(_loadedCount == _bundleNames.Count)
			{
				Complete();
			}
		}

		private void OnError(string error)
		{
			if(_onError != null)
			{
				_onError(error);
			}
		}

		private void Complete()
		{
			Done();

			if(_onComplete != null)
			{
				_onComplete();
			}
		}
	}
}
