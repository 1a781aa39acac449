/*
 * Keeps the local media cache directory and its database rows in step through one static instance.
 * GetItem returns a record only while its files still exist, and deletes stale rows otherwise.
 * Cleanup expires old deletable records, then sweeps aged files from the directory. Each call
 * builds its own CacheManagerDataAccess over the connection string read at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Trace.Common.Media.DataAccess;
using LandaRen.Core.Servers;

namespace Trace.Common.Media
{
	internal sealed class CacheManager
	{
		/// <summary>
		/// Added to DateTime.Now as hours, so expiry is one hour back: at 10:00 the threshold is
		/// 09:00.
		/// </summary>
		private const int CACHE_HOURS = -1;
		private const string KEYFILE = "keys.txt";
		
		private readonly string connectionString;

		static CacheManager()
		{
			Instance = new CacheManager();
		}

		private CacheManager()
		{
			var weldeRio = new Server();
			connectionString = weldeRio.WeldeRioDb;
		}

		public static CacheManager Instance { get; }

		public CacheItem GetItem(int trackingNumber, int serverId)
		{
			var dataAccess = new CacheManagerDataAccess(connectionString);
			var cacheItem = dataAccess.GetItems(trackingNumber, serverId);
			
			if (cacheItem != null)
			{
				if (cacheItem.MediaType != MediaTypeEnum.Wma && cacheItem.MediaType != MediaTypeEnum.Mp3 &&
					cacheItem.MediaType != MediaTypeEnum.Wav)
				{
					// GetFilePath can itself throw FileNotFoundException for an invalid path; that
					// escapes to the caller instead of clearing the rows.
					if (File.Exists(cacheItem.GetFilePath()))
					{
						return cacheItem;
					}

					dataAccess.DeleteItems(trackingNumber, serverId);
					return null;
				}

				// An audio entry survives only if every valid path exists. One missing file
				// removes all rows for this tracking number and server.
				foreach (var path in cacheItem.GetAudioPaths())
				{
					if (!File.Exists(path))
					{
						dataAccess.DeleteItems(trackingNumber, serverId);
						return null;
					}
				}
				return cacheItem;
			}

			return null;
		}

		public void AddCacheItem(CacheItem item)
		{
			var dataAccess = new CacheManagerDataAccess(connectionString);
			dataAccess.InsertItem(item);
		}

		public void Cleanup(string localCacheFileDirectory)
		{
			var dataAccess = new CacheManagerDataAccess(connectionString);
			var itemsToDelete = dataAccess.GetOlderItems(DateTime.Now.AddHours(CACHE_HOURS));
			foreach (var i in GetDeletableItems(itemsToDelete))
			{
				DeleteCachedFile(i);
				dataAccess.DeleteItem(i.TrackerLocalCacheID);
			}

			var dir = new DirectoryInfo(localCacheFileDirectory);
			// Age here is file creation time against the one-hour threshold, independent of the
			// database. Failed deletes are ignored.
			var itemsToCleanup = dir.GetFiles().Where(e => e.CreationTime < DateTime.Now.AddHours(CACHE_HOURS));
			foreach (var f in itemsToCleanup)
			{
				try
				{
					f.Delete();
				}
				catch { /* Don't care if delete fails */ }
			}

			CleanupTemporaryImages("*.jpg", localCacheFileDirectory);
			CleanupTemporaryImages("*.png", localCacheFileDirectory);
			CleanupAnnotationTemporaryFiles(localCacheFileDirectory);
		}

		private static void CleanupTemporaryImages(string fileType, string localCacheFileDirectory)
		{
			var files = Directory.GetFiles(localCacheFileDirectory, fileType);
			foreach (var file in files)
			{
				var img = new FileInfo(file);
				// The threshold is midnight three days back, so a run at any time on the 10th
				// removes images created before the 7th at 00:00.
				if (img.CreationTime < DateTime.Today.AddDays(-3))
				{
					try
					{
						img.Delete();
					}
					catch { /*Failing silently*/ }
				}
			}
		}
		
		private static void CleanupAnnotationTemporaryFiles(string localCacheFileDirectory)
		{
			var keys = Path.Combine(localCacheFileDirectory, KEYFILE);
			if (File.Exists(keys))
			{
				var linesInFile = System.IO.File.ReadAllLines(keys);
				foreach (var line in linesInFile)
				{
					var fileInDeletion = new FileInfo(Path.Combine(localCacheFileDirectory, line));
					// This is today at midnight minus four hours, i.e. 20:00 of the previous day,
					// whatever the time of the run. Each line of keys.txt names a file relative to
					// the cache directory.
					if (fileInDeletion.CreationTime < DateTime.Today.AddHours(-4))
					{
						try
						{
							fileInDeletion.Delete();
						}
						catch { /*Failing silently*/ }
					}
				}
			}
		}

		public void InvalidateCacheItem(int trackingNumber, int serverId)
		{
			var dataAccess = new CacheManagerDataAccess(connectionString);
			// The record is read before deleting so its file names are still known. If no record
			// exists, DeleteCachedFile receives null and its catch-all swallows the error.
			var itemToDelete = dataAccess.GetItems(trackingNumber, serverId);
			dataAccess.DeleteItems(trackingNumber, serverId);
			DeleteCachedFile(itemToDelete);
		}

		private IEnumerable<CacheItem> GetDeletableItems(List<CacheItem> cacheItems)
		{
			foreach (var item in cacheItems)
			{
				if (item.IsDeletable)
				{
					yield return item;
				}
			}
		}

		private void DeleteCachedFile(CacheItem cacheItem)
		{
			try
			{
				if (cacheItem.AudioFileCount > 0)
				{
					foreach (var p in cacheItem.GetAudioPaths())
					{
						if (File.Exists(p))
						{
							File.Delete(p);
						}
					}
				}
				else
				{

					if (File.Exists(cacheItem.GetFilePath()))
					{
						File.Delete(cacheItem.GetFilePath());
					}
				}
			}
			catch { /* Fail silently. We don't really care about deleting cache files from disk. */ }
		}
	}
}
