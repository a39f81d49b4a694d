/*
 * Downloads bundles one at a time from registered name lists through a caller-supplied request
 * function. A download is attempted when the request is set, a list is added, Start is called, or
 * the previous download finishes or fails. Each attempt needs the manager active, nothing in
 * flight and a request set. Lists are scanned from the first added, so an earlier list is drained
 * before a later one gets a turn.
 */
using System;
using System.Collections.Generic;
using SyneMex.AssetBundles.Bundles;
using UnityEngine;

namespace SyneMex.BackgroundLoaderManagement
{
    public static class BackgroundLoaderManager
    {
        private static readonly List<IBackgroundLoadList> _downloadLists = new List<IBackgroundLoadList>();

        private static Func<string, Action<AssetBundle>, Action<string>, BaseBundle> _downloadRequest;

        private static bool _active;
        private static bool _downloading;

        private static string _downloadingBundleName;

        public static Func<string, Action<AssetBundle>, Action<string>, BaseBundle> DownloadRequest
        {
            set
            {
                _downloadRequest = value;

                DownloadNext();
            }
        }

        public static void AddDownloadList(IBackgroundLoadList downloadList)
        {
            _downloadLists.Add(downloadList);

            DownloadNext();
        }

        public static void Start()
        {
            if (!_active)
            {
                _active = true;

                DownloadNext();
            }
        }

        /// <summary>
        /// Only blocks new downloads; a download in flight still finishes, and the DownloadNext its
        /// callback triggers then does nothing.
        /// </summary>
        public static void Stop()
        {
            _active = false;
        }

        private static void OnComplete(AssetBundle bundle)
        {
            _downloading = false;
            
            DownloadNext();
        }

        /// <summary>
        /// The failed name is logged and skipped, not retried, because GetNext has already moved
        /// past it.
        /// </summary>
        private static void OnError(string error)
        {
            Debug.LogWarningFormat("[BackgroundLoaderManager] Failed to download {0}.", _downloadingBundleName);
            _downloading = false;

            DownloadNext();
        }

        private static void DownloadNext()
        {
            if (_active && !_downloading && _downloadRequest != null)
            {
                foreach (IBackgroundLoadList downloadList in _downloadLists)
                    if (downloadList.HasNext())
                    {
                        _downloading = true;
                        _downloadingBundleName = downloadList.GetNext();

                        // The returned bundle object is not kept; progress is tracked only through
                        // the OnComplete and OnError callbacks.
                        _downloadRequest(_downloadingBundleName, OnComplete, OnError);

                        break;
                    }
            }
            else if (_downloadRequest == null)
            {
                // This warning is logged on every attempt while the request is unset, including
                // while the manager is inactive.
                Debug.LogWarning("[BackgroundLoaderManager] Download request is not set.");
            }
        }
    }
}
