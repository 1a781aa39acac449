/*
 * Reads and writes the local cache table through stored procedures via Dapper. Each method opens
 * its own SqlConnection, disposed when the method returns. Dapper maps result columns onto
 * CacheItem properties by name.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;
using System.Data;
using System.Linq;
using LandaRen.Core.Utilities;

namespace Trace.Common.Media.DataAccess
{
	class CacheManagerDataAccess
	{
		private string ConnectionString { get; set; }

		public CacheManagerDataAccess(string connection)
		{
			// The connection text goes through SanitizeConnectionString once, and every later call
			// reuses the result.
			ConnectionString = connection.SanitizeConnectionString();
		}

		public CacheItem GetItems(int trackingNumber, int serverId)
		{
			using var connection = new SqlConnection(ConnectionString);
			// Returns the first matching row, or null when none matches; CacheManager treats null
			// as a cache miss.
			return connection.Query<CacheItem>("TrackerLocalCache_GetItem", new { TrackingNumber = trackingNumber, ServerId = serverId }, commandType: CommandType.StoredProcedure).FirstOrDefault();
		}

		public List<CacheItem> GetOlderItems(DateTime threshold)
		{
			using var connection = new SqlConnection(ConnectionString);
			return connection.Query<CacheItem>("TrackerLocalCache_GetOlderFiles", new { Threshold = threshold }, commandType: CommandType.StoredProcedure).ToList();
		}

		public void DeleteItem(int trackerLocalCacheId)
		{
			using var connection = new SqlConnection(ConnectionString);
			connection.Execute("TrackerLocalCache_DeleteItem", new { TrackerLocalCacheId = trackerLocalCacheId }, commandType: CommandType.StoredProcedure);
		}

		/// <summary>
		/// Unlike DeleteItem, which is keyed by the cache row ID, this is keyed by tracking number
		/// and server.
		/// </summary>
		public void DeleteItems(int trackingNumber, int serverId)
		{
			using var connection = new SqlConnection(ConnectionString);
			connection.Execute("TrackerLocalCache_Delete", new { TrackingNumber = trackingNumber, ServerId = serverId }, commandType: CommandType.StoredProcedure);
		}

		public void InsertItem(CacheItem item)
		{
			using var connection = new SqlConnection(ConnectionString);
			// MediaType is sent as its integer value, and TrackerLocalCacheID is not sent.
			connection.Execute("TrackerLocalCache_Insert", new
			{
				TrackingNumber = item.TrackingNumber,
				FilePath = item.FilePath,
				CachedFileName = item.CachedFileName,
				OriginalFileName = item.OriginalFileName,
				MediaType = (int)item.MediaType,
				DateAdded = item.DateAdded,
				IsDeletable = item.IsDeletable,
				ServerId = item.ServerID,
				AudioFileCount = item.AudioFileCount,
				OriginalAudioFileNames = item.OriginalAudioFileNames,
				CachedAudioFileNames = item.CachedAudioFileNames
			}, commandType: CommandType.StoredProcedure);
		}
	}
}
