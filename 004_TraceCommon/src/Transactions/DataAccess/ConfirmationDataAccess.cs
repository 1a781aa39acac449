using System.Linq;
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions.DataAccess
{
    /// <summary>
    /// The confirmation data access.
    /// </summary>
    public static class ConfirmationDataAccess
    {
        /// <summary>
        /// The check if a profile already exists for this team.
        /// </summary>
        /// <param name="teamId">
        /// The team the profile will apply to.
        /// </param>
        /// <param name="connectionString">
        /// The connection string.
        /// </param>
        /// <returns>
        /// A bool indicating if a profile exists.
        /// </returns>
        public static bool ConfirmationProfileExistsForTeam(string teamId, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // The procedure is expected to return exactly one count row; Single throws on zero
                // rows or several, and any count above zero means a profile exists.
                var output = conn.Query<int>("Confirmation_ProfileExistsForTeam", new { TeamID = teamId }, null, true, null, CommandType.StoredProcedure).Single();
                return output > 0;
            }
        }

        /// <summary>
        /// The check if a profile already exists for this team - Async.
        /// </summary>
        /// <param name="teamId">
        /// The team the profile will apply to.
        /// </param>
        /// <param name="connectionString">
        /// The connection string.
        /// </param>
        /// <returns>
        /// A task for a bool indicating if a profile exists.
        /// </returns>
        public static async Task<bool> ConfirmationProfileExistsForTeamAsync(string teamId, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // This sends the same procedure and parameter as the synchronous version, so both
                // give the same answer for a given team.
                var output = await conn.QueryAsync<int>("Confirmation_ProfileExistsForTeam", new { TeamID = teamId}, null, null, CommandType.StoredProcedure);
                // Single is applied after the await, so a result without exactly one row throws
                // here as an exception on the returned task.
                return output.Single() > 0;
            }
        }

        /// <summary>
        /// The get confirmation profile for team.
        /// </summary>
        /// <param name="teamId">
        /// The team ID.
        /// </param>
        /// <param name="connectionString">
        /// The connection string.
        /// </param>
        /// <returns>
        /// A confirmation profile object.
        /// </returns>
        public static ConfirmationDataSet.ConfirmationProfilesRow GetConfirmationProfileForTeam(string teamId, string connectionString)
        {
            var profileDataTable = new ConfirmationDataSet.ConfirmationProfilesDataTable();
            // The connection is not opened explicitly; Dapper opens it for ExecuteReader, and both
            // the connection and the reader are disposed after loading.
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            using (var reader = conn.ExecuteReader("Confirmation_GetProfileForTeam", new { TeamID = teamId }, null, null, CommandType.StoredProcedure))
            {
                // The reader is loaded into an untyped table first and then merged, so the typed
                // table takes in only columns whose names match its schema.
                var table = new DataTable();
                table.Load(reader);
                profileDataTable.Merge(table);
            }

            // Indexing row 0 throws when the team has no profile; when several come back, only the
            // first merged row is returned.
            return profileDataTable[0];
        }

        /// <summary>
        /// The get all available confirmation profiles.
        /// </summary>
        /// <param name="connectionString">
        /// The connection string.
        /// </param>
        /// <returns>
        /// A <see cref="ConfirmationDataSet"/> object.
        /// </returns>
        public static ConfirmationDataSet.ConfirmationProfilesDataTable GetAllConfirmationProfiles(string connectionString)
        {
            var profileDataTable = new ConfirmationDataSet.ConfirmationProfilesDataTable();
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            using (var reader = conn.ExecuteReader("Confirmation_GetAllProfiles", null, null, null, CommandType.StoredProcedure))
            {
                var table = new DataTable();
                table.Load(reader);
                // An empty result leaves the typed table empty rather than null, so callers can
                // iterate it directly.
                profileDataTable.Merge(table);
            }

            return profileDataTable;
        }

        /// <summary>
        /// The save confirmation profile.
        /// </summary>
        /// <param name="profile">
        /// The profile
        /// </param>
        /// <param name="connectionString">
        /// The connection string.
        /// </param>
        public static void SaveConfirmationProfile(ConfirmationProfile profile, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // The profile id is sent along with its other fields, so the stored procedure
                // decides whether this call inserts or updates.
                conn.Execute("Confirmation_SaveProfile", new { ProfileID = profile.ProfileID, ProfileName = profile.ProfileName, TeamID = profile.TeamID, DateScheduledFieldID = profile.DateScheduledFieldID, IsActive = profile.IsActive }, null, null, CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// The delete confirmation profile.
        /// </summary>
        /// <param name="profileId">
        /// The profile id.
        /// </param>
        /// <param name="connectionString">
        /// The connection string.
        /// </param>
        public static void DeleteConfirmationProfile(int profileId, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Only the profile is passed here; anything linked to it, such as its custom field
                // ids, is left to the stored procedure.
                conn.Execute("Confirmation_DeleteProfile", new { ProfileID = profileId }, null, null, CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// The get custom field Id list for profile.
        /// </summary>
        /// <param name="profileId">
        /// The profile id.
        /// </param>
        /// <param name="connectionString">
        /// The connection string.
        /// </param>
        /// <returns>
        /// List of integers.
        /// </returns>
        public static List<int> GetCustomFieldIDListForProfile(int profileId, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // The custom field ids are returned as a list, which is empty when the profile has
                // none.
                var output = conn.Query<int>("Confirmation_GetCustomFieldIDListForProfile", new { ProfileId = profileId }, null, true, null, CommandType.StoredProcedure).ToList();
                return output;
            }
        }
    }
}
