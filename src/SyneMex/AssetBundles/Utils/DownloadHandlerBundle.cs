using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace SyneMex.AssetBundles.Utils
{
	/// <summary>
	/// File can be big, to prevent runtime GC we stream to a temp file for the download then move to fileHash later
	/// </summary>
	public class DownloadHandlerBundle : DownloadHandlerScript
	{
		static private string tempNameFormat = "{0}.temp_bundle";

		protected FileStream _fileStream;
		protected string _filePath;

		protected int contentSz = 0;
		protected int bytesDownloaded = 0;
		protected bool usingTempFile = false;

		/// <summary>
		/// If we had to abort then we don't want to update the filehash to signal completed download
		/// </summary>
		protected bool aborted = false;



		////////////////////////////
		// Initialization

		public DownloadHandlerBundle( string filePath,bool useTempFile ) : base()
		{
			Setup( filePath,useTempFile );
		}

		public DownloadHandlerBundle( string filePath,byte[] buffer,bool useTempFile ) : base( buffer )
		{
			Setup( filePath,useTempFile );
		}

		public void AbortDownload()
		{
			aborted = true;
			// delete the file ref'ed by _fileStream
			string tmpFile = _fileStream.Name;
			this._fileStream.Close();
			this._fileStream.Dispose();
			if ( File.Exists( tmpFile ) )
			{
				File.Delete( tmpFile );
			}
		}


		//////////////////////
		// Virtual Overrides

		protected string GetTempDownloadFilename()
		{
			return String.Format( tempNameFormat,_filePath );
		}

		protected void Setup( string filePath,bool useTempFile )
		{
			this._filePath = filePath;
			this.usingTempFile = useTempFile;
			string fname = usingTempFile ? GetTempDownloadFilename() : _filePath;
			// FileMode.Create truncates any existing file, so without a temp file the earlier copy
			// at the final path is lost as soon as the download starts.
			this._fileStream = new FileStream( fname,FileMode.Create );
		}

		/// <summary>
		/// Callback method for when data is received.
		/// </summary>
		protected override bool ReceiveData( byte[] data,int dataLength )
		{
			bool didWrite = false;
			if ( !aborted && data!=null && data.Length >= 1 )
			{
				if ( data.Length < dataLength )
				{
					throw new Exception( string.Format( "dataLength {0} exceeds buffer size {1}",dataLength,data.Length ) );
				}
				_fileStream.Write( data,0,dataLength );
				bytesDownloaded += dataLength;
				didWrite = true;
			}
			// Returning false tells Unity to stop the transfer, which happens after an abort or on
			// a null or empty chunk.
			return didWrite;
		}

		/// <summary>
		/// Callback when data transfer has completed.
		/// </summary>
		protected override void CompleteContent()
		{
			// AbortDownload has already closed the stream and deleted its file.
			if ( aborted )
			{
				return;
			}

			string tmpName = _fileStream.Name;
			this._fileStream.Close();
			this._fileStream.Dispose();

			if ( usingTempFile )
			{
				// move from temp filename to final filename
				try
				{
					// File.Move throws when the destination exists, so the old bundle is removed
					// first.
					if ( File.Exists( _filePath ) )
					{
						File.Delete( _filePath );
					}
					File.Move( tmpName,_filePath );
				}
				catch ( Exception e )
				{
					throw new Exception( string.Format( "Could not move {0} to {1}",tmpName,_filePath ),e );
				}
			}
		}

		protected override float GetProgress()
		{
			if ( contentSz > 0 )
			{
				// For example, 512 of 2048 bytes gives 0.25. Before a content length arrives, or
				// when it is zero, progress stays 0.
				return (float)bytesDownloaded/contentSz;
			}
			return 0f;
		}

		protected override void ReceiveContentLength( int contentLength )
		{
			base.ReceiveContentLength( contentLength );
			contentSz = contentLength;
		}

	}
}
