/*
 * Reads and writes Tracker user data. Each method opens its own SqlConnection on the sanitized
 * connection string from the constructor, runs one stored procedure or query through Dapper, and
 * disposes the connection before returning. Account facts (names, team, hospital, account number,
 * security groups, trace user id) are not queried here. They come from a new
 * AccountDetailsDataAccess on the same connection string, and the transaction access check depends
 * on one of them. Lists are fully materialised with ToList, so no reader outlives its connection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Trace.Clients.Tracker.Users.Models;
using Trace.Common.Printers.DataAccess;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Users.DataAccess
{
    /// <summary>
    /// Tracker user reads and writes. Account reads go through AccountDetailsDataAccess on the
    /// same connection; printers through the common PrintDataAccess.
    /// </summary>
    public class UserDataAccess
    {
        public UserDataAccess(string connectionString)
        {
            // Sanitizing once here means every method, and every AccountDetailsDataAccess built
            // from ConnectionString, uses the same cleaned string.
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        private string ConnectionString { get; }

        /// <summary>
        /// A new instance is built on every access; nothing is kept between calls.
        /// </summary>
        private AccountDetailsDataAccess AccountDetails => new AccountDetailsDataAccess(ConnectionString);

        /// <summary>
        /// The connection is disposed only when the awaited procedure call has finished.
        /// </summary>
        public async Task UpdateSessionExpirationAsync(string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            await conn.ExecuteAsync("User_UpdateSessionExpiration", new { UserID = userId }, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// The same access rule as the record search: the user is on the record, or is a member of
        /// one of its security groups.
        /// </summary>
        private const string HasAccessSql = @"SELECT CASE WHEN
    EXISTS(SELECT 1 FROM [AldaVo].[dbo].[VCRHA] WHERE TrackNo = @TrackNo AND TraceUserId = @TraceUserId)
    OR EXISTS(SELECT 1 FROM [AldaVo].[dbo].[VCSecGroup] WHERE TrackNo = @TrackNo AND SecGroupMasterID IN (SELECT SecGroupMasterID FROM Aldavo.dbo.SecGroupMembers WHERE TraceUserId = @TraceUserId))
    THEN 1 ELSE 0 END";

        /// <summary>
        /// Resolves the user's trace id first, then runs HasAccessSql, whose 1 or 0 maps to true or
        /// false. Example: a user with no VCRHA row for tracking number 5 who belongs to a security
        /// group linked to that record gets true.
        /// </summary>
        public bool HasPermissionsForTransaction(string userId, int trackingNumber)
        {
            var traceUserId = GetTraceUserId(userId);
            using var conn = new SqlConnection(ConnectionString);
            return conn.ExecuteScalar<bool>(HasAccessSql, new { TrackNo = trackingNumber, TraceUserId = traceUserId });
        }

        /// <summary>
        /// Only the query is awaited. The trace id lookup before it runs synchronously.
        /// </summary>
        public async Task<bool> HasPermissionsForTransactionAsync(string userId, int trackingNumber)
        {
            var traceUserId = GetTraceUserId(userId);
            using var conn = new SqlConnection(ConnectionString);
            return await conn.ExecuteScalarAsync<bool>(HasAccessSql, new { TrackNo = trackingNumber, TraceUserId = traceUserId });
        }

        public void UpdateLastLoggedInDate(string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            conn.Execute("User_UpdateLastLoggedInDate", new { UserID = userId }, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// A user unknown to the account store, or one whose Tracker access is off, is not verified.
        /// </summary>
        public bool VerifyTrackerUserAccess(string userId)
        {
            // A null account short-circuits before IsTrackerActive is read, so an unknown user
            // returns false without throwing.
            var account = AccountDetails.GetVctUserAccountDetails(userId);
            return account != null && account.IsTrackerActive;
        }

        public DataTable GetTeamPrinters(string teamId)
        {
            return PrintDataAccess.GetActivePrinters(ConnectionString, teamId);
        }

        public bool IsUrgentRulesSetup()
        {
            using var conn = new SqlConnection(ConnectionString);
            // True when UrgentMapping has at least one row, whatever that row contains.
            return conn.ExecuteScalar<bool>("SELECT CASE WHEN EXISTS(SELECT 1 FROM UrgentMapping) THEN 1 ELSE 0 END");
        }

        /// <summary>
        /// The four active-user lists differ only in procedure and filter: a team id, the user's
        /// hospital, a given hospital, or the user's own team.
        /// </summary>
        public List<TrackerUserItem> GetActiveTrackerUsersByTeam(string teamFilter)
        {
            using var conn = new SqlConnection(ConnectionString);
            return conn.Query<TrackerUserItem>("User_GetActiveTrackerUsersByTeam", new { TeamID = teamFilter }, commandType: CommandType.StoredProcedure).ToList();
        }

        public List<TrackerUserItem> GetActiveTrackerUsers(string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            return conn.Query<TrackerUserItem>("User_GetActiveTrackerUsersFromHospital", new { UserID = userId }, commandType: CommandType.StoredProcedure).ToList();
        }

        public List<TrackerUserItem> GetActiveTrackerUsersForHospital(string hospitalId)
        {
            using var conn = new SqlConnection(ConnectionString);
            return conn.Query<TrackerUserItem>("User_GetActiveTrackerUsersForHospital", new { HospitalID = hospitalId }, commandType: CommandType.StoredProcedure).ToList();
        }

        public List<TrackerUserItem> GetActiveTrackerUsersForSameTeam(string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            return conn.Query<TrackerUserItem>("User_GetActiveTrackerUsersFromTeam", new { UserID = userId }, commandType: CommandType.StoredProcedure).ToList();
        }

        public List<UserListItem> GetUserList(string selectedHospital)
        {
            using var conn = new SqlConnection(ConnectionString);
            return conn.Query<UserListItem>("User_GetUserList", new { HospitalID = selectedHospital }, commandType: CommandType.StoredProcedure).ToList();
        }

        public Collection<string> GetInsuranceProviders(string userId, string filter, int maxRows)
        {
            using var conn = new SqlConnection(ConnectionString);
            // filter and maxRows go to the procedure unchanged; the result is copied into a new
            // Collection.
            return new Collection<string>(conn.Query<string>("InsuranceProviders_Retrieve", new { UserID = userId, Filter = filter, MaxRows = maxRows }, commandType: CommandType.StoredProcedure).ToList());
        }

        /// <summary>
        /// The enum member's name is the stored key, so renaming a TrackerUserPreference member
        /// leaves its saved values unreachable. SingleOrDefault gives null when no row exists and
        /// throws when the procedure returns more than one.
        /// </summary>
        public string RetrieveUserPreference(TrackerUserPreference preference, string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            return conn.Query<string>("UserPreferences_Retrieve", new { UserID = userId, Preference = preference.ToString() }, commandType: CommandType.StoredProcedure).SingleOrDefault();
        }

        public async Task<string> RetrieveUserPreferenceAsync(TrackerUserPreference preference, string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            return (await conn.QueryAsync<string>("UserPreferences_Retrieve", new { UserID = userId, Preference = preference.ToString() }, commandType: CommandType.StoredProcedure)).SingleOrDefault();
        }

        /// <summary>
        /// Insert and update are separate procedures, so the caller must already know whether a
        /// value exists, for example from a null RetrieveUserPreference result.
        /// </summary>
        public void InsertUserPreference(TrackerUserPreference preference, string userId, string preferenceValue)
        {
            using var conn = new SqlConnection(ConnectionString);
            conn.Execute("UserPreferences_Insert", new { UserID = userId, Preference = preference.ToString(), PreferenceValue = preferenceValue }, commandType: CommandType.StoredProcedure);
        }

        public void UpdateUserPreference(TrackerUserPreference preference, string userId, string preferenceValue)
        {
            using var conn = new SqlConnection(ConnectionString);
            conn.Execute("UserPreferences_Update", new { UserID = userId, Preference = preference.ToString(), PreferenceValue = preferenceValue }, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// The flag's value at the most specific level set for the user (user, team, department,
        /// hospital, then '!ALL'); empty when it is set nowhere.
        /// </summary>
        public string RetrieveUserFlag(string userId, string flag)
        {
            // Delegates with this instance's connection string.
            return Common.Clients.DataAccess.ClientDataAccess.GetSystemFlag(userId, flag, ConnectionString);
        }

        /// <summary>
        /// A user with no Aldavo account gives (null, null) rather than throwing.
        /// </summary>
        public (string FirstName, string LastName) GetUserName(string userId)
        {
            var account = AccountDetails.GetAldavoUserAccountDetails(userId);
            return (account?.FirstName, account?.LastName);
        }

        public int GetTraceUserId(string userId)
        {
            return AccountDetails.GetTraceUserId(userId);
        }

        /// <summary>
        /// Same null rule as GetUserName; TrackerClientCaching.GetUserTeam reads the Team part of
        /// this tuple.
        /// </summary>
        public (string Team, string Hospital) GetUserTeamAndHospital(string userId)
        {
            var account = AccountDetails.GetAldavoUserAccountDetails(userId);
            return (account?.HomeTeam, account?.HomeHospital);
        }

        public async Task<(string Team, string Hospital)> GetUserTeamAndHospitalAsync(string userId)
        {
            var account = await AccountDetails.GetAldavoUserAccountDetailsAsync(userId);
            return (account?.HomeTeam, account?.HomeHospital);
        }

        /// <summary>
        /// Null when the account store has no row for the user.
        /// </summary>
        public string GetUserAccountNumber(string userId)
        {
            return AccountDetails.GetVctUserAccountDetails(userId)?.AcctNo;
        }

        /// <summary>
        /// Copied into an array, so callers such as TrackerClientCaching get a fixed snapshot of
        /// the groups.
        /// </summary>
        public string[] GetUserSecurityGroups(string userId)
        {
            return AccountDetails.GetUserSecurityGroups(userId).ToArray();
        }
    }
}
