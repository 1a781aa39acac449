/*
 * Reads and writes a user's saved searches and the worklists kept per user and per team in SQL
 * Server through Dapper. Every public method opens its own SqlConnection from the connection
 * string stored at construction, runs one or two commands, and disposes the connection before
 * returning, so no connection or transaction spans calls. Reads map result rows onto
 * SavedSearchItem, or onto AdminSavedSearchItem for the admin listing. Writes pass ids, labels,
 * positions and the search entry as a byte array. All methods but the admin listing call stored
 * procedures; that one sends inline SQL.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Trace.Clients.Tracker.Records.Models;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Records.DataAccess
{
    /// <summary>
    /// Its only state is the connection string, so one instance can serve repeated calls.
    /// </summary>
    public class FavoritesDataAccess
    {
        /// <summary>
        /// The raw string goes through StringExtensions.SanitizeConnectionString before it is
        /// stored, and every connection is built from that result.
        /// </summary>
        public FavoritesDataAccess(string connectionString)
        {
            ConnectionString = StringExtensions.SanitizeConnectionString(connectionString);
        }

        /// <summary>
        /// Getter-only and set only in the constructor, so all calls on an instance reach the same
        /// database.
        /// </summary>
        private string ConnectionString { get; }
        /// <summary>
        /// ToList turns Dapper's result into the List the signature promises; a procedure that
        /// returns no rows gives an empty list, not null.
        /// </summary>
        public List<SavedSearchItem> GetSearchListing(string userId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<SavedSearchItem>("TrackerSavedSearches_RetrieveList", new { UserId = userId }, commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }
        /// <summary>
        /// Same shape as GetSearchListing but calls a different procedure; which rows it returns is
        /// decided there.
        /// </summary>
        public List<SavedSearchItem> GetSavedSearchListing(string userId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<SavedSearchItem>("TrackerSavedSearches_RetrieveSavedList", new { UserId = userId }, commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }
    
        /// <summary>
        /// Runs the team query and then the user query on one connection and appends both into one
        /// list, so team rows come first. Nothing removes duplicates, so an item returned by both
        /// procedures appears twice.
        /// </summary>
        public List<SavedSearchItem> GetWorklists(string userId,string teamId)
        {
            List<SavedSearchItem> retList = new List<SavedSearchItem>();
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                retList.AddRange(conn.Query<SavedSearchItem>("WorklistTeams_Retrieve", new { TeamId = teamId }, commandType: System.Data.CommandType.StoredProcedure).ToList());
                retList.AddRange(conn.Query<SavedSearchItem>("WorklistUsers_Retrieve", new { UserId = userId }, commandType: System.Data.CommandType.StoredProcedure).ToList());
            }
            return retList;
        }
        /// <summary>
        /// Overload for callers without a team: the list holds only the WorklistUsers_Retrieve
        /// rows.
        /// </summary>
        public List<SavedSearchItem> GetWorklists(string userId)
        {
            List<SavedSearchItem> retList = new List<SavedSearchItem>();
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                retList.AddRange(conn.Query<SavedSearchItem>("WorklistUsers_Retrieve", new { UserId = userId }, commandType: System.Data.CommandType.StoredProcedure).ToList());
            }
            return retList;
        }
        /// <summary>
        /// Returns only the SearchEntry bytes of the first row. The result is null when no row
        /// matches, through FirstOrDefault and the null-conditional, or when that row's SearchEntry
        /// is null.
        /// </summary>
        public byte[] GetSearchItem(Guid trackerSavedSearchId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<SavedSearchItem>("TrackerSavedSearches_RetrieveItem", new { TrackerSavedSearchId = trackerSavedSearchId }, commandType: System.Data.CommandType.StoredProcedure).FirstOrDefault()?.SearchEntry;
            }
        }
        /// <summary>
        /// Plain list read, with the same empty-list rule as the other listing methods.
        /// </summary>
        public List<SavedSearchItem> GetSavedSearches(string userId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<SavedSearchItem>("TrackerSavedSearches_Retrieve", new { UserId = userId }, commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }
        /// <summary>
        /// Uses the Extended procedure rather than WorklistUsers_Retrieve; the columns it adds are
        /// defined by the procedure.
        /// </summary>
        public List<SavedSearchItem> GetUserWorklistsForRearranging(string userId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<SavedSearchItem>("WorklistUsers_RetrieveExtended", new { UserId = userId }, commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }
        /// <summary>
        /// Team counterpart of GetUserWorklistsForRearranging, keyed by team id only.
        /// </summary>
        public List<SavedSearchItem> GetTeamWorklistsForRearranging(string teamId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<SavedSearchItem>("WorklistTeams_RetrieveExtended", new { TeamId = teamId }, commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }
        /// <summary>
        /// Execute returns the affected-row count, but it is discarded, so the caller cannot tell
        /// whether any row was removed.
        /// </summary>
        public void DeleteSavedSearch(Guid trackerSavedSearchId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("TrackerSavedSearches_Delete", new { TrackerSavedSearchId = trackerSavedSearchId }, commandType: System.Data.CommandType.StoredProcedure);
            }
        }
        /// <summary>
        /// The user and team deletes both send the id under the name TrackerSavedSearchId, the
        /// parameter name the procedures receive.
        /// </summary>
        public void DeleteUserWorklist(Guid trackerSavedSearchId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("WorklistUsers_Delete", new { TrackerSavedSearchId = trackerSavedSearchId }, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Separate from DeleteUserWorklist because team worklists live behind their own procedure.
        /// </summary>
        public void DeleteTeamWorklist(Guid trackerSavedSearchId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("WorklistTeams_Delete", new { TrackerSavedSearchId = trackerSavedSearchId }, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Position is a short, so it travels as a 16-bit value. No new id comes back, so a caller
        /// that needs it must read the listing again.
        /// </summary>
        public void CreateSavedSearch(string userId, short position, string label, byte[] searchEntry)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("TrackerSavedSearches_Create", new { UserId = userId, Position = position, Label = label, SearchEntry = searchEntry }, commandType: System.Data.CommandType.StoredProcedure);
            }
        }
        
        /// <summary>
        /// Creates a fresh worklist with a label. No position is passed here, unlike
        /// CreateSavedSearch.
        /// </summary>
        public void CreateUserWorklist(string userId, string label, byte[] searchEntry)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("WorklistUsers_Create", new { UserId = userId, Label = label, SearchEntry = searchEntry }, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Overload that copies an existing worklist. The leading Guid sets it apart from the
        /// label-based version, and no label is sent, so the procedure decides where the copy's
        /// label comes from.
        /// </summary>
        public void CreateUserWorklist(Guid originWorklistId,string userId, byte[] searchEntry)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("WorklistUsers_CreateByCopy", new { OriginWorklistId = originWorklistId, UserId = userId, SearchEntry = searchEntry }, commandType: System.Data.CommandType.StoredProcedure);
            }
        }
        /// <summary>
        /// Team version of the copy: the origin id and the new search entry go to the team
        /// procedure together with the target team.
        /// </summary>
        public void CreateTeamWorklist(Guid originWorklistId, string teamId, byte[] searchEntry)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("WorklistTeams_CreateByCopy", new { OriginWorklistId = originWorklistId, TeamId = teamId, SearchEntry = searchEntry }, commandType: System.Data.CommandType.StoredProcedure);
            }
        }
        /// <summary>
        /// All five values are sent in one call; how each column is changed is decided by the
        /// procedure.
        /// </summary>
        public void UpdateSavedSearch(Guid trackerSavedSearchId, string userId, short position, string label, byte[] searchEntry)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("TrackerSavedSearches_Update", new { TrackerSavedSearchId = trackerSavedSearchId, UserId = userId, Position = position, Label = label, SearchEntry = searchEntry }, commandType: System.Data.CommandType.StoredProcedure);
            }
        }
        /// <summary>
        /// Same parameters as UpdateSavedSearch, aimed at the per-user worklist procedure.
        /// </summary>
        public void UpdateUserWorklist(Guid trackerSavedSearchId, string userId, short position, string label, byte[] searchEntry)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("WorklistUsers_Update", new { TrackerSavedSearchId = trackerSavedSearchId, UserId = userId, Position = position, Label = label, SearchEntry = searchEntry }, commandType: System.Data.CommandType.StoredProcedure);
            }
        }
        /// <summary>
        /// Takes a team id where the user and saved-search updates take a user id.
        /// </summary>
        public void UpdateTeamWorklist(Guid trackerSavedSearchId, string teamId, short position, string label, byte[] searchEntry)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("WorklistTeams_Update", new { TrackerSavedSearchId = trackerSavedSearchId, TeamId = teamId, Position = position, Label = label, SearchEntry = searchEntry }, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Builds one listing of saved searches, team worklists and individual worklists for
        /// administration, with no filter by user or team.
        /// </summary>
        public List<AdminSavedSearchItem> AdminGetAllWorklistSearchListing()
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // Three SELECTs are combined with UNION, each tagged with a literal Type. Team
                // worklists give NULL for UserID and UserName. Only saved searches with
                // IsWorklistSearch = 1 are included. The inner joins drop any row whose user, home
                // team or hospital has no match. UNION rather than UNION ALL removes identical
                // rows. Dapper maps columns to AdminSavedSearchItem by name, so the aliases must
                // match its properties.
                return conn.Query<AdminSavedSearchItem>(@"
                    (SELECT 'SavedSearch' AS [Type],
                    s.TrackerSavedSearchID AS ID,
                          [UserID]
	  	                      ,t.Team AS [TeamID]
                          ,CalcFullName1 as UserName
                          ,t.Description as UserTeam
                          ,h.HospitalName
                          ,[SearchLabel]
                          ,SearchEntry
	                      ,Position
                      FROM [WeldeRio].[dbo].[TrackerSavedSearches] s
                        inner join aldavo.dbo.rha r
                            on r.RHA_ID = s.UserID
                        inner join aldavo.dbo.TeamMaster t
                            on r.HomeTeam = t.Team
                        inner join aldavo.dbo.HospitalMaster h
                            on t.HospitalID = h.HospitalID
	                    WHERE IsWorklistSearch = 1
		                    )

                    UNION

                    (SELECT 'TeamWorklist' AS [Type],
                    s.TrackerSavedSearchID AS ID,
                          NULL AS [UserID]
	                      ,t.Team AS [TeamID]
                          ,NULL as UserName
                          ,t.Description as UserTeam
                          ,h.HospitalName
                          ,[SearchLabel]
                          ,SearchEntry
	                      ,Position
                      FROM [WeldeRio].[dbo].[WorklistTeams] s
                        inner join aldavo.dbo.TeamMaster t
                            on s.TeamId = t.Team
                        inner join aldavo.dbo.HospitalMaster h
                            on t.HospitalID = h.HospitalID
		                    )

                    UNION

                    (SELECT 'IndividualWorklist' AS [Type],
                    s.TrackerSavedSearchID AS ID,
                          [UserID]
	  	                      ,t.Team AS [TeamID]
                          ,CalcFullName1 as UserName
                          ,t.Description as UserTeam
                          ,h.HospitalName
                          ,[SearchLabel]
                          ,SearchEntry
	                      ,Position
                      FROM [WeldeRio].[dbo].[WorklistUsers] s
                        inner join aldavo.dbo.rha r
                            on r.RHA_ID = s.UserID
                        inner join aldavo.dbo.TeamMaster t
                            on r.HomeTeam = t.Team
                        inner join aldavo.dbo.HospitalMaster h
                            on t.HospitalID = h.HospitalID
		                    )
                    ", commandType: System.Data.CommandType.Text).ToList();
            }
        }
    }
}
