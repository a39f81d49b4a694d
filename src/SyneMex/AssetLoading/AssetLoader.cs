/*
 * Wraps synchronous and asynchronous loads from an asset bundle, returning null when the bundle is
 * null, and notifies callers when async loads finish. Each async call queues an AssetRequest in a
 * staging list. Update, which must be called repeatedly, moves staged requests into the active
 * list, dispatches callbacks for those that are done and then removes them. No callback fires
 * until Update runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SyneMex.AssetLoading
{
	/// <summary>
	/// Lets us load assets and get notified when our asset requests are done
	/// </summary>
	public class AssetLoader
	{
		/// <summary>
		/// A callback that starts another async load adds to this staging list, not to _requests
		/// while Update enumerates it; that request is then polled from the next Update.
		/// </summary>
		protected List<AssetRequest> _requestsToAdd = new List<AssetRequest>();
		protected List<AssetRequest> _requests = new List<AssetRequest>();
		/// <summary>
		/// Finished requests are collected here and removed after the loop, since removing from
		/// _requests during the foreach would throw.
		/// </summary>
		protected List<AssetRequest> _requestsToRemove = new List<AssetRequest>();

		public AssetLoader()
		{

		}

		public UnityEngine.Object LoadAsset( AssetBundle bundle,string assetName )
		{
			return LoadAsset<UnityEngine.Object>( bundle,assetName );
		}

		public UnityEngine.Object LoadAsset( AssetBundle bundle,string assetName,Type type )
		{
			UnityEngine.Object asset = null;
			if ( bundle!=null )
			{
				asset = bundle.LoadAsset( assetName,type );
			}
			return asset;

		}

		public T LoadAsset<T>( AssetBundle bundle,string assetName ) where T : UnityEngine.Object
		{
			// Casting null gives null, so a missing asset or a null bundle returns null rather
			// than throwing.
			return (T)LoadAsset( bundle,assetName,typeof( T ) );
		}

		public AssetBundleRequest LoadAssetAsync( AssetBundle bundle,string assetName,Action<UnityEngine.Object,AssetRequest> callback = null )
		{
			return LoadAssetAsync<UnityEngine.Object>( bundle,assetName,callback );
		}

		public AssetBundleRequest LoadAssetAsync( AssetBundle bundle,string assetName,Type type,Action<UnityEngine.Object,AssetRequest> callback = null )
		{
			AssetBundleRequest abrequest = null;
			if ( bundle!=null )
			{
				abrequest = bundle.LoadAssetAsync( assetName,type );
				// Only a non-null bundle is queued; with a null bundle nothing is queued and the
				// callback never fires.
				_requestsToAdd.Add( new AssetRequest( abrequest,bundle.name,assetName,callback ) );
			}
			return abrequest;
		}

		public AssetBundleRequest LoadAssetAsync<T>( AssetBundle bundle,string assetName,Action<UnityEngine.Object,AssetRequest> callback = null ) where T : UnityEngine.Object
		{
			return LoadAssetAsync( bundle,assetName,typeof( T ),callback );
		}



		public UnityEngine.Object[] LoadAllAssets( AssetBundle bundle )
		{
			return LoadAllAssets<UnityEngine.Object>( bundle );
		}

		public UnityEngine.Object[] LoadAllAssets( AssetBundle bundle,Type type )
		{
			UnityEngine.Object[] asset = null;
			if ( bundle!=null )
			{
				asset = bundle.LoadAllAssets( type );
			}
			return asset;
		}

		public T[] LoadAllAssets<T>( AssetBundle bundle ) where T : UnityEngine.Object
		{
			UnityEngine.Object[] assets = LoadAllAssets( bundle,typeof( T ) );
			if ( assets==null )
			{
				return null;
			}
			T[] typedAssets = new T[assets.Length];
			for ( int i = 0;i < assets.Length;++i )
			{
				typedAssets[i] = (T)assets[i];
			}
			return typedAssets;
		}

		public AssetBundleRequest LoadAllAssetsAsync( AssetBundle bundle,Action<UnityEngine.Object[],AssetRequest> callback = null )
		{
			return LoadAllAssetsAsync<UnityEngine.Object>( bundle,callback );
		}

		public AssetBundleRequest LoadAllAssetsAsync( AssetBundle bundle,Type type,Action<UnityEngine.Object[],AssetRequest> callback = null )
		{
			AssetBundleRequest abrequest = null;
			if ( bundle!=null )
			{
				abrequest = bundle.LoadAllAssetsAsync( type );
				_requestsToAdd.Add( new AssetRequest( abrequest,bundle.name,callback ) );
			}
			return abrequest;
		}

		public AssetBundleRequest LoadAllAssetsAsync<T>( AssetBundle bundle,Action<UnityEngine.Object[],AssetRequest> callback = null ) where T : UnityEngine.Object
		{
			return LoadAllAssetsAsync( bundle,typeof( T ),callback );
		}


		/// <summary>
		/// call to check if asset load is done
		/// </summary>
		public void Update()
		{
			if ( _requests.Count > 0 || _requestsToAdd.Count > 0 )
			{
				// alloc new requests
				if ( _requestsToAdd.Count > 0 )
				{
					// Staged requests join before polling, so one that is already done is
					// dispatched in this same call.
					foreach ( var req in _requestsToAdd )
					{
						_requests.Add( req );
					}
					_requestsToAdd.Clear();
				}

				foreach ( var req in _requests )
				{
					if ( req.IsDone )
					{
						// execute callback
						req.DispatchCallback();
						// remove from queue
						_requestsToRemove.Add( req );
					}
				}

				// remove from queue of pending requests
				if ( _requestsToRemove.Count > 0 )
				{
					foreach ( var req in _requestsToRemove )
					{
						_requests.Remove( req );
					}
					_requestsToRemove.Clear();
				}
			}
		}
	}
}
