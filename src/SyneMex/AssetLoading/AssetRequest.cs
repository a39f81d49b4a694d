/*
 * Pairs an AssetBundleRequest with its bundle name, asset name and one callback, which
 * DispatchCallback invokes with the loaded asset or all assets and the request itself.
 */
using UnityEngine;
using System;

namespace SyneMex.AssetLoading
{
	/// <summary>
	/// Vehicle for load callback logic
	/// </summary>
	public class AssetRequest
	{
		/// <summary>
		/// Used as the asset name for requests made by the all-assets constructor.
		/// </summary>
		private const string ALL_ASSETS = "allAssets";

		private AssetBundleRequest _request;

		private string _bundleName;
		private string _assetName;

		private Action<UnityEngine.Object,AssetRequest> _assetCallback;
		private Action<UnityEngine.Object[],AssetRequest> _allAssetsCallback;
			

		public AssetRequest( AssetBundleRequest request,
							 string bundleName,
							 string assetName,
							 Action<UnityEngine.Object,AssetRequest> callback = null )
		{
			_request = request;
			_bundleName = bundleName;
			_assetName = assetName;
			_assetCallback = callback;
		}


		public AssetRequest( AssetBundleRequest request,
							 string bundleName,
							 Action<UnityEngine.Object[],AssetRequest> callback = null )
		{
			_request = request;
			_bundleName = bundleName;
			_assetName = ALL_ASSETS;
			_allAssetsCallback = callback;
		}

		public bool IsDone
		{
			get
			{
				// Reads the wrapped request each time, so it turns true once Unity finishes the
				// load.
				return _request.isDone;
			}
		}

		public string BundleName
		{
			get
			{
				return _bundleName;
			}
		}

		public string AssetName
		{
			get
			{
				return _assetName;
			}
		}


		/// <summary>
		/// Each constructor sets only one callback kind, so at most one fires; nothing fires when
		/// that callback was null.
		/// </summary>
		public void DispatchCallback()
		{
			if ( _assetCallback!=null )
			{
				_assetCallback( _request.asset,this );
			}
			if ( _allAssetsCallback!=null )
			{
				_allAssetsCallback( _request.allAssets,this );
			}
		}
	}
}
