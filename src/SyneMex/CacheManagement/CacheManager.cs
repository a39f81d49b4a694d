/*
 * Tracks cache directories with a per-directory expiry in seconds, reports their size, and deletes
 * expired files or all of them. Only files directly inside each directory are counted or deleted,
 * because Directory.GetFiles is called without subdirectory search.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SyneMex.CacheManagement
{
    public static class CacheManager
    {
        // dirPath, expireTime in seconds
        private static Dictionary<string, int> _cacheDirs = new Dictionary<string, int>();


        /// <summary>
        /// Re-adding a path overwrites its expiry; the default of 12960000 s is 150 days.
        /// </summary>
        public static void AddCacheDir(string dirPath, int defaultExpireTime = 12960000)
        {
            _cacheDirs[dirPath] = defaultExpireTime;
        }

        public static long GetCacheSize()
        {
            long size = 0L;

            foreach (KeyValuePair<string, int> kvp in _cacheDirs)
                size += GetCacheSize(kvp.Key);

            return size;
        }

        public static long GetCacheSize(string dirPath)
        {
            long size = 0L;

            string[] fileEntries = Directory.GetFiles(dirPath);
            foreach (string fileName in fileEntries)
                size += new FileInfo(fileName).Length;

            return size;
        }

        /// <summary>
        /// Sizes above 1073741823 bytes (1 GiB minus one) are shown in GB, the rest in MB, to one
        /// decimal: 1610612736 bytes gives "1.5 GB" and 524288 bytes gives "0.5 MB".
        /// </summary>
        public static string GetCacheSizeStr()
        {
            long size = GetCacheSize();
            return size > 1024 * 1024 * 1024 - 1 ? string.Format("{0:n1} GB", size / 1073741824d) : string.Format("{0:n1} MB", size / 1048576d);
        }

        public static string GetCacheSizeStr(string dirPath)
        {
            long size = GetCacheSize(dirPath);
            return size > 1024 * 1024 * 1024 - 1 ? string.Format("{0:n1} GB", size / 1073741824d) : string.Format("{0:n1} MB", size / 1048576d);
        }

        /// <summary>
        /// Deletes a file when its last access time is at least the directory's expiry in seconds
        /// before now, with both times in local time.
        /// </summary>
        public static void PruneCache()
        {
            foreach (KeyValuePair<string, int> kvp in _cacheDirs)
            {
                string[] fileEntries = Directory.GetFiles(kvp.Key);
                foreach (string fileName in fileEntries)
                    if (DateTime.Now.Subtract(File.GetLastAccessTime(fileName)).TotalSeconds >= kvp.Value)
                        File.Delete(fileName);
            }
        }

        /// <summary>
        /// Deletes every top-level file under the given path, whether or not it is registered, and
        /// leaves subdirectories and any registry entry in place.
        /// </summary>
        public static void WipeCacheEntry(string dirPath)
        {
            string[] fileEntries = Directory.GetFiles(dirPath);
            foreach (string fileName in fileEntries)
                File.Delete(fileName);
        }
    }
}
