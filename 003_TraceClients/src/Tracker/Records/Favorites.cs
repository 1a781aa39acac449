/*
 * Loads, creates, updates and deletes a user's saved searches and the worklists of users and
 * teams, through a FavoritesDataAccess built on the current server's WeldeRioDb. Search queries
 * are stored as BinaryFormatter output compressed with Deflate. EncodeQuery writes that form, and
 * DecodeQuery and GetSavedSearchOrWorklistEntry read it back. GetSavedSearchOrWorklistEntry checks
 * TrackerClientCaching before it goes to the database, and it caches each query it decodes. The
 * copy methods read an entry through that path and then write it as a new worklist for the target
 * user or team.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using Trace.Clients.Tracker.Records.DataAccess;
using Trace.Clients.Tracker.Records.Models;
using Trace.Clients.Tracker.Users;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

#endregion

namespace Trace.Clients.Tracker.Records
{
	/// <summary>
	/// The only state is the server. Each method creates a new FavoritesDataAccess from
	/// CurrentServer.WeldeRioDb, so nothing else carries over between calls.
	/// </summary>
	public class Favorites
	{
		private Server CurrentServer { get; set; }

		public Favorites(Server currentServer)
		{
			CurrentServer = currentServer;
		}

		/// <summary>
		/// Loads the source entry (from the cache first), updates it with the target user, and
		/// stores it through the Guid overload of CreateUserWorklist. When the lookup gives null,
		/// for example because the stored bytes could not be decoded, the method returns and writes
		/// nothing.
		/// </summary>
		public void CopyWorklist(Guid trackerSavedSearchId, string userId)
		{
			var searchQuery = GetSavedSearchOrWorklistEntry(trackerSavedSearchId);

			if (searchQuery == null)
			{
				return;
			}

			var copiedToUser = new User(CurrentServer, userId);

			// The query is changed in place before it is encoded. On a cache hit this is the same
			// object the cache returned.
			searchQuery.UpdateWithCurrentUser(copiedToUser);

			CreateUserWorklist(trackerSavedSearchId, userId, searchQuery);
		}

		/// <summary>
		/// Unlike CopyWorklist, the query is stored unchanged, without any user update, before
		/// CreateTeamWorklist encodes it.
		/// </summary>
		public void CopyWorklistToTeam(Guid trackerSavedSearchId, string teamId)
		{
			var searchQuery = GetSavedSearchOrWorklistEntry(trackerSavedSearchId);

			if (searchQuery == null)
			{
				return;
			}

			CreateTeamWorklist(trackerSavedSearchId, teamId, searchQuery);
		}

		public List<SavedSearchItem> GetSearchListing(string userId)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			return dataAccess.GetSearchListing(userId);
		}

		public List<SavedSearchItem> GetSavedSearchListing(string userId)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			return dataAccess.GetSavedSearchListing(userId);
		}

		public List<SavedSearchItem> GetWorklists(string userId, string teamId)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			return dataAccess.GetWorklists(userId, teamId);
		}

		public List<SavedSearchItem> GetWorklists(string userId)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			return dataAccess.GetWorklists(userId);
		}

		/// <summary>
		/// Returns the raw compressed bytes as stored. DecodeQuery or GetSavedSearchOrWorklistEntry
		/// turn them into a SearchQuery.
		/// </summary>
		public byte[] GetSearchItem(Guid trackerSavedSearchId)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			return dataAccess.GetSearchItem(trackerSavedSearchId);
		}

		/// <summary>
		/// Returns the cached query when the cache reports a hit. Otherwise it reads the stored
		/// bytes, inflates and deserializes them, caches the result and returns it. Any failure is
		/// logged and gives null.
		/// </summary>
		public SearchQuery GetSavedSearchOrWorklistEntry(Guid trackerSavedSearchId)
		{
			var (cached, tsearchQuery) = TrackerClientCaching.GetSavedTrackerSearch(trackerSavedSearchId);

			// When the flag is true, the query from the cache is returned as is, even if it is
			// null.
			if (cached)
			{
				return tsearchQuery;
			}

			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			try
			{
				// The bytes are read through a DeflateStream to match how EncodeQuery wrote them.
				// Because leaveOpen is false, disposing the DeflateStream also closes the
				// MemoryStream.
				using (var stream = new MemoryStream(dataAccess.GetSearchItem(trackerSavedSearchId)))
				{
					using (var decompress = new DeflateStream(stream, CompressionMode.Decompress, false))
					{
						// The Binder resolves the type names recorded in the stream to types while
						// deserializing. Simple assembly format matches the setting EncodeQuery
						// writes with.
						var formatter = new BinaryFormatter
						{
							AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
							Binder = new BinaryFormatterHelper()
						};
						var searchQuery = (SearchQuery)formatter.Deserialize(decompress);

						// Only a query that decodes successfully is cached. After a failure
						// nothing is stored, so every later call for that id reads the database
						// again.
						TrackerClientCaching.SetSavedTrackerSearch(trackerSavedSearchId, searchQuery);

						return searchQuery;
					}
				}
			}
			catch (Exception exception)
			{
				// This catches failures of the database read, the decompression, the
				// deserialization or the cast to SearchQuery. Each is logged with the id and ends
				// as null, and the copy methods return without writing on null.
				Log.LogException(ApplicationEnum.Tracker, "Favorites.GetSavedSearchOrWorklistEntry", string.Format("Unable to properly deflate and/or deserialize favorite ID: {0}. This entry may be corrupt and may need to be deleted from the database.", trackerSavedSearchId), exception, System.Diagnostics.TraceEventType.Error);

				return null;
			}
		}

		public List<SavedSearchItem> GetSavedSearches(string userId)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			return dataAccess.GetSavedSearches(userId);
		}

		public List<SavedSearchItem> GetUserWorklistsForRearranging(string userId)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			return dataAccess.GetUserWorklistsForRearranging(userId);
		}

		public List<SavedSearchItem> GetTeamWorklistsForRearranging(string teamId)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			return dataAccess.GetTeamWorklistsForRearranging(teamId);
		}

		public void DeleteSavedSearch(Guid trackerSavedSearchId)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			dataAccess.DeleteSavedSearch(trackerSavedSearchId);
		}

		public void DeleteUserWorklist(Guid trackerSavedSearchId)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			dataAccess.DeleteUserWorklist(trackerSavedSearchId);
		}

		public void DeleteTeamWorklist(Guid trackerSavedSearchId)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			dataAccess.DeleteTeamWorklist(trackerSavedSearchId);
		}

		public void CreateSavedSearch(string userId, short position, string label, SearchQuery searchEntry)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			// A null or empty label becomes "Saved Search". The query is stored in EncodeQuery's
			// compressed form.
			dataAccess.CreateSavedSearch(userId, position, string.IsNullOrEmpty(label) ? "Saved Search" : label, EncodeQuery(searchEntry));
		}

		public void CreateUserWorklist(string userId, string label, SearchQuery searchEntry)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			// A null or empty label becomes "Saved Worklist".
			dataAccess.CreateUserWorklist(userId, string.IsNullOrEmpty(label) ? "Saved Worklist" : label, EncodeQuery(searchEntry));
		}

		/// <summary>
		/// This overload takes the source entry's id instead of a label. CopyWorklist uses it to
		/// write the copied query for the target user.
		/// </summary>
		public void CreateUserWorklist(Guid trackerSavedSearchId, string userId, SearchQuery searchEntry)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			dataAccess.CreateUserWorklist(trackerSavedSearchId, userId, EncodeQuery(searchEntry));
		}

		public void CreateTeamWorklist(Guid trackerSavedSearchId, string teamId, SearchQuery searchEntry)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			dataAccess.CreateTeamWorklist(trackerSavedSearchId, teamId, EncodeQuery(searchEntry));
		}

		/// <summary>
		/// The update methods take bytes that are already encoded and pass the label through
		/// without a default. The bytes must be EncodeQuery output, or reading the entry later logs
		/// an error and gives null.
		/// </summary>
		public void UpdateSavedSearch(Guid trackerSavedSearchId, string userId, short position, string label, byte[] searchEntry)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			dataAccess.UpdateSavedSearch(trackerSavedSearchId, userId, position, label, searchEntry);
		}

		public void UpdateUserWorklist(Guid trackerSavedSearchId, string userId, short position, string label, byte[] searchEntry)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			dataAccess.UpdateUserWorklist(trackerSavedSearchId, userId, position, label, searchEntry);
		}

		public void UpdateTeamWorklist(Guid trackerSavedSearchId, string teamId, short position, string label, byte[] searchEntry)
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			dataAccess.UpdateTeamWorklist(trackerSavedSearchId, teamId, position, label, searchEntry);
		}

		/// <summary>
		/// Serializes the query with BinaryFormatter straight into a DeflateStream over an
		/// in-memory buffer, producing the byte form the database stores.
		/// </summary>
		public static byte[] EncodeQuery(SearchQuery query)
		{
			byte[] compressedQuery;

			using (var outFile = new MemoryStream())
			{
				using (var compress = new DeflateStream(outFile, CompressionMode.Compress, false))
				{
					new BinaryFormatter { AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple }.Serialize(compress, query);
				}

				// ToArray runs only after the inner using has disposed the DeflateStream, which
				// writes the final compressed block. Reading the buffer inside that block would
				// give truncated data. ToArray still works on the MemoryStream once it is closed.
				compressedQuery = outFile.ToArray();
			}

			return compressedQuery;
		}

		/// <summary>
		/// Decodes bytes the same way GetSavedSearchOrWorklistEntry does, but without the cache and
		/// without a catch. A corrupt or null input throws to the caller instead of returning null.
		/// </summary>
		public static SearchQuery DecodeQuery(byte[] encodedQuery)
		{
			using (var instream = new MemoryStream(encodedQuery))
			{
				using (var decompress = new DeflateStream(instream, CompressionMode.Decompress, false))
				{
					var formatter = new BinaryFormatter
					{
						AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
						Binder = new BinaryFormatterHelper()
					};

					return (SearchQuery)formatter.Deserialize(decompress);
				}
			}
		}

		public List<AdminSavedSearchItem> AdminGetAllWorklistSearchListing()
		{
			var dataAccess = new FavoritesDataAccess(CurrentServer.WeldeRioDb);

			return dataAccess.AdminGetAllWorklistSearchListing();
		}
	}
}
