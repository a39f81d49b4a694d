/*
 * Reads and writes a versioned binary container that holds raw Unity manifest bytes and
 * case-insensitive maps of loose file names, file sizes and bundle asset lists, and answers
 * lookups against them. The layout is an int version, an int length with the manifest bytes, then
 * loose-file pairs, size pairs (version 2 and up) and bundle asset lists (version 3), each section
 * led by an int count. Load and LoadFromMemory also turn the embedded bytes into an
 * AssetBundleManifest, which the hash, bundle and dependency lookups need; LoadRaw only parses the
 * container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SyneMex.AssetBundles
{
	public class BundlesManifest
	{
		/// <summary>
		/// Highest version Deserialize accepts, and the version Serialize writes.
		/// </summary>
		private static readonly int kVersion = 3;

		/// <summary>
		/// Serialize writes nothing while this is null.
		/// </summary>
		public byte[] unityManifest = null;
		protected Dictionary<string, string> looseFiles = null;
		protected Dictionary<string, long> filesSizes = null;
		protected Dictionary<string, List<string>> assetMap = null;
		/// <summary>
		/// Set only by Load and LoadFromMemory; after LoadRaw it stays null, so GetAllAssetBundles
		/// and GetAllDependencies return null.
		/// </summary>
		private AssetBundleManifest manifest = null;



		//////////////////////

		public BundlesManifest()
		{
		}

		//////////////////////

		public void Load( string path )
		{
			using ( FileStream filestream = new FileStream( path,FileMode.Open,FileAccess.Read ) )
			{
				Deserialize( filestream );
			}

			// load AssetBundleManifest from unityManifest data
			AssetBundle assetbundle = AssetBundle.LoadFromMemory( unityManifest );
			manifest = assetbundle.LoadAsset<AssetBundleManifest>( "AssetBundleManifest" );
			assetbundle.Unload( false );
		}

		/// <summary>
		/// Load just the binary data, for when we don't need the AssetBundleManifest
		/// </summary>
		public void LoadRaw( string path )
		{
			using ( FileStream filestream = new FileStream( path,FileMode.Open,FileAccess.Read ) )
			{
				Deserialize( filestream );
			}
		}

		public void LoadFromMemory( byte[] mem )
		{
			using ( MemoryStream ms = new MemoryStream( mem ) )
			{
				Deserialize( ms );
			}

			// load AssetBundleManifest from unityManifest data
			AssetBundle assetbundle = AssetBundle.LoadFromMemory( unityManifest );
			manifest = assetbundle.LoadAsset<AssetBundleManifest>( "AssetBundleManifest" );
			assetbundle.Unload( false );
		}


		public void Serialize( Stream stream )
		{
			if ( unityManifest==null )
			{
				return; // nothing to write
			}

			// Disposing the BinaryWriter also closes the caller's stream. Strings are written
			// length-prefixed, and Deserialize reads them back with ReadString.
			using ( var w = new BinaryWriter( stream ) )
			{
				// write version
				int ver = kVersion;
				w.Write( ver );

				// write size and data for uniy manifest
				int sz = unityManifest.Length;
				w.Write( sz );
				w.Write( unityManifest,0,sz );

				// write looseFiles
				int fNum = ( looseFiles!=null ) ? looseFiles.Count : 0;
				w.Write( fNum );
				if ( looseFiles!=null )
				{
					foreach ( var pair in looseFiles )
					{
						w.Write( pair.Key );
						w.Write( pair.Value );
					}
				}

				// write filesSizes
				fNum = ( filesSizes!=null ) ? filesSizes.Count : 0;
				w.Write( fNum );
				if ( filesSizes!=null )
				{
					foreach ( var pair in filesSizes )
					{
						w.Write( pair.Key );
						w.Write( pair.Value );
					}
				}

				// write assetMap
				fNum = ( assetMap!=null ) ? assetMap.Count : 0;
				w.Write( fNum );
				if ( assetMap!=null )
				{
					foreach ( var pair in assetMap )
					{
						var bundleAssets = pair.Value;
						var dCnt = bundleAssets.Count;
						w.Write( pair.Key );
						w.Write( dCnt );
						foreach ( var assetName in bundleAssets )
						{
							w.Write( assetName );
						}
					}
				}
			}
		}

		public void Deserialize( Stream stream )
		{
			using ( var r = new BinaryReader( stream ) )
			{
				// version
				int ver = r.ReadInt32();
				// Versions 1 to 3 are read; older data lacks the later sections, so on a fresh
				// instance filesSizes and assetMap stay null and the size lookups return 0.
				if ( ver < 1 || ver > kVersion )
				{
					string msg = string.Format( "Unhandled version {0}",ver );
					throw new Exception( msg );
				}

				// read unity manifest
				int size = r.ReadInt32();
				CheckCount( r,size,1 );
				unityManifest = new byte[size];
				// A short read means the stream ended before the stated manifest length.
				int readCnt = r.Read( unityManifest,0,size );
				if ( readCnt!=size )
				{
					throw new Exception( "Manifest corrupt" );
				}

				// read looseFiles
				int looseCnt = r.ReadInt32();
				CheckCount( r,looseCnt,2 );
				// Add throws on a duplicate key, compared ignoring case.
				looseFiles = new Dictionary<string, string>( looseCnt,StringComparer.InvariantCultureIgnoreCase );
				if ( looseCnt > 0 )
				{
					for ( int i = 0;i < looseCnt;++i )
					{
						string key = r.ReadString();
						string val = r.ReadString();
						// add to dictionary
						looseFiles.Add( key,val );
					}
				}

				if ( ver >= 2 )
				{
					// read filesSizes
					int fCnt = r.ReadInt32();
					// Each size entry takes at least 9 bytes: a one-byte string length prefix and
					// an 8-byte long.
					CheckCount( r,fCnt,9 );
					filesSizes = new Dictionary<string, long>( fCnt,StringComparer.InvariantCultureIgnoreCase );
					if ( fCnt > 0 )
					{
						for ( int i = 0;i < fCnt;++i )
						{
							string key = r.ReadString();
							long val = r.ReadInt64();
							// add to dictionary
							filesSizes.Add( key,val );
						}
					}
				}

				if ( ver >= 3 )
				{
					// read assetMap
					int mapCnt = r.ReadInt32();
					CheckCount( r,mapCnt,5 );
					// With zero entries assetMap stays null, so GetAllAssetBundleAssetNames then
					// throws for every name.
					if ( mapCnt > 0 )
					{
						assetMap = new Dictionary<string, List<string>>( mapCnt,StringComparer.InvariantCultureIgnoreCase );

						for ( int i = 0;i < mapCnt;++i )
						{
							string bundleName = r.ReadString();
							int defCnt = r.ReadInt32();
							CheckCount( r,defCnt,1 );
							var defaultAssets = new List<string>( defCnt );
							for ( int j = 0;j < defCnt;++j )
							{
								string assetName = r.ReadString();
								defaultAssets.Add( assetName );
							}
							assetMap.Add( bundleName,defaultAssets );
						}
					}
				}
			}
		}


		/// <summary>
		/// Rejects a negative count, or on a seekable stream a count the remaining bytes cannot
		/// hold, before anything is allocated from it. For example, 100 bytes left at 9 bytes per
		/// item allows 100/9 = 11 items, so a count of 20 throws. Non-seekable streams get only the
		/// negative check.
		/// </summary>
		private static void CheckCount( BinaryReader r,int count,int minBytesPerItem )
		{
			Stream s = r.BaseStream;
			if ( count < 0 || ( s.CanSeek && count > ( s.Length - s.Position )/minBytesPerItem ) )
			{
				throw new Exception( "Manifest corrupt" );
			}
		}


		////////////////////////////////////////////

		public string GetAssetBundleDownloadFilename( string bundleName )
		{
			// Needs manifest from Load or LoadFromMemory; "Chars" becomes "chars~" followed by its
			// hash, the name~token form that ManifestBundle splits.
			string lwrName = bundleName.ToLower();
			var hash = manifest.GetAssetBundleHash( lwrName );
			lwrName += "~" + hash;
			return lwrName;
		}

		public long GetAssetBundleSize( string bundleName )
		{
			// A missing sizes section gives 0, but a section that lacks the name throws.
			if ( filesSizes==null )
			{
				return 0; // no bundles
			}
			long size = 0;
			if ( !filesSizes.TryGetValue( bundleName,out size ) )
			{
				throw new Exception( string.Format( "Failed to find mapped asset bundle size for \"{0}\"!",bundleName ) );
			}
			return size;
		}

		public string[] GetAllAssetBundleAssetNames( string bundleName )
		{
			List<string> assetList = null;
			if ( assetMap==null || !assetMap.TryGetValue( bundleName,out assetList ) )
			{
				throw new Exception( string.Format( "Failed to find asset listfor \"{0}\"!",bundleName ) );
			}
			return assetList.ToArray();
		}

		public string GetLooseDownloadFilename( string looseName )
		{
			string filename = null;
			if ( !looseFiles.TryGetValue( looseName,out filename ) )
			{
				throw new Exception( string.Format( "Failed to find mapped loose file for \"{0}\"!",looseName ) );
			}
			return filename;
		}

		public string[] GetAllLooseFiles()
		{
			// Returns null, not an empty array, when there are no loose files.
			if ( looseFiles==null || looseFiles.Count==0 )
			{
				return null;
			}
			string[] allLoose = new string[looseFiles.Count];
			int idx = 0;
			foreach ( KeyValuePair<string, string> kvp in looseFiles )
			{
				allLoose[idx++] = kvp.Key;
			}
			return allLoose;
		}

		public Dictionary<string, string> GetLooseFilesDict()
		{
			if ( looseFiles==null || looseFiles.Count==0 )
			{
				return null;
			}

			// The copy is separate from the internal map and uses the default, case-sensitive
			// comparer.
			var copy = new Dictionary<string, string>( looseFiles );
			return copy;
		}

		public long GetLooseFileSize( string looseName )
		{
			if ( filesSizes==null )
			{
				return 0; // no loose files
			}

			long size = 0;
			if ( !filesSizes.TryGetValue( looseName,out size ) )
			{
				throw new Exception( string.Format( "Failed to find mapped loose file size for \"{0}\"!",looseName ) );
			}
			return size;
		}

		/// <summary>
		/// Returns all AssetBundle names with dependencies
		/// </summary>
		public string[] GetAllAssetBundles()
		{
			if ( manifest==null )
			{
				return null;
			}
			return manifest.GetAllAssetBundles();
		}

		public string[] GetAllDependencies( string assetBundleName )
		{
			if ( manifest==null )
			{
				return null;
			}
			return manifest.GetAllDependencies( assetBundleName );
		}
	}
}
