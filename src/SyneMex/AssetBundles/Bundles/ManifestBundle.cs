/*
 * Downloads or reuses a cached manifest container file, checks it against the MD5 in its file
 * name, parses it with BundlesManifest and loads the embedded Unity manifest bytes as an asset
 * bundle. isDone is polled: once the download or cache is ready, it validates the file, deletes it
 * and calls Retry on a mismatch, or else starts the async load. HandleLoadComplete then uses that
 * load's request, fires the bundle and loose-file-map callbacks and unloads the bundle.
 */
using SyneMex.AssetBundles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace SyneMex.AssetBundles.Bundles
{
	/// <summary>
	/// Loads AssetBundleManifest from platform file 
	/// </summary>
	public class ManifestBundle : Bundle
	{
		/// <summary>
		/// Filled in isDone from the downloaded file; HandleLoadComplete reads its loose-file map
		/// and then drops its Unity manifest bytes.
		/// </summary>
		private BundlesManifest _bundlesManifest;

		/// <summary>
		/// Receives a copy of the loose-file map, or null when there are none.
		/// </summary>
		private Action<Dictionary<string, string>> _loadedLooseAssetsMapCallback;

		public ManifestBundle( string assetBundleName,
			string baseUrl,
			string baseFilePath,
			int retry,
			bool canUseLocalBundles,
			Action<AssetBundle> onCompelte = null,
			Action<string> onError = null )
			: base( assetBundleName, baseUrl, baseFilePath, retry, canUseLocalBundles, onCompelte, onError )
		{
		}

		public ManifestBundle( string assetBundleName,
			Hash128 hash,
			string baseUrl,
			string baseFilePath,
			int retry,
			bool canUseLocalBundles,
			Action<AssetBundle> onCompelte = null,
			Action<string> onError = null )
			: base( assetBundleName, hash, baseUrl, baseFilePath, retry, canUseLocalBundles, onCompelte, onError )
		{
		}


		public virtual bool CheckManifestFileValid()
		{
			// The file name is expected as name~md5: "bundles~<hash>" splits into two tokens, and
			// the second is compared with the file's hash.
			string[] tokens = Path.GetFileNameWithoutExtension( _filePath ).Split( '~' );
			if ( tokens.Length==2 )
			{
				string md5 = string.Empty;
				using ( var md5Check = MD5.Create() )
				{
					using ( var stream = File.OpenRead( _filePath ) )
					{
						// Lower-case hex without dashes, the form the name token must have to
						// compare equal.
						md5 = BitConverter.ToString( md5Check.ComputeHash( stream ) ).Replace( "-", String.Empty ).ToLower();
					}
				}
				if ( tokens[1]!=md5 )
				{
					return false;
				}
			}
			else
			{
				// A name without exactly one '~' cannot be checked, so the file is accepted after
				// this warning.
				Debug.LogWarningFormat( "Couldn't get MD5 from filename {0}",_filePath );
			}


			return true;
		}


		/// <summary>
		/// Return true when finished or error
		/// </summary>
		public override bool isDone
		{
			get
			{
				if ( _complete )
				{
					return true;
				}
				// wait for loading
				if ( _started && (_isCached || _loader.isDone) )
				{
					// wait for reading (ignoring timeout)
					if ( _createRequest==null )
					{
						// Runs only while _createRequest is unset, so a valid file is checked
						// once; a bad file is deleted so the retry cannot reuse it, and returning
						// false keeps callers polling.
						if ( !CheckManifestFileValid() )
						{
							// remove it and redownload
							File.Delete( _filePath );
							if ( !Retry() )
							{
								InvokeError( string.Format( "Corrupt ManifestBundle {0}.  Retry failed",_filePath ) );
							}
							return false;
						}

						_latency = ( DateTime.Now - _sentTimestamp ).TotalMilliseconds;
						_webExceptionStatus = System.Net.WebExceptionStatus.Success;
						_bundlesManifest = new BundlesManifest();
						_bundlesManifest.LoadRaw( _filePath );
						_createRequest = AssetBundle.LoadFromMemoryAsync( _bundlesManifest.unityManifest );
					}
				}
				// wait for callback notification
				return _createRequest!=null && _createRequest.isDone;
			}
		}

		public override float progress
		{
			get
			{
				// Download and load each count for half: a download at 0.6 with no load started
				// gives (0.6 + 0) * 0.5 = 0.3, and a started bundle with no loader counts its
				// download as 1.
				float dloadProg = ( _started ) ? ( ( _loader!=null ) ? _loader.downloadProgress : 1 ) : 0;
				float loadProg = ( _createRequest!=null ) ? _createRequest.progress : 0;
				return ( _complete ) ? 1 : ( ( dloadProg + loadProg )*0.5f );
			}
		}

		// cleanup asset bundle and keep just the manifest asset
		public override void HandleLoadComplete()
		{
			// Needs the request started in isDone, so this must only run after isDone has returned
			// true.
			_bundle = _createRequest.assetBundle;
			// fire the callbacks that want AssetBundleManifest
			if ( _onComplete!=null && _onComplete.GetInvocationList().Length > 0 )
			{
				_onComplete( _bundle );
			}
			if ( _loadedLooseAssetsMapCallback!=null && _loadedLooseAssetsMapCallback.GetInvocationList().Length > 0 )
			{
				_loadedLooseAssetsMapCallback( _bundlesManifest.GetLooseFilesDict() );
			}

			if ( _bundlesManifest!=null )
			{
				_bundlesManifest.unityManifest = null; // don't need no more
			}
			// finished with the bundle
			_bundle.Unload( false );
			_bundle = null;
			_complete = true;
		}



		public override void DisposeLoader()
		{
			base.DisposeLoader();
			// remove callback;
			Delegate.RemoveAll( _loadedLooseAssetsMapCallback,_loadedLooseAssetsMapCallback );
			_createRequest = null; ;
		}

		public override void Dispose()
		{
		}

		public void AddLoadedLooseAssetsMapCallback( Action<Dictionary<string, string>> callback )
		{
			if ( _loadedLooseAssetsMapCallback!=null )
			{
				_loadedLooseAssetsMapCallback += callback;
			}
			else
			{
				_loadedLooseAssetsMapCallback = callback;
			}

		}
	}
}
