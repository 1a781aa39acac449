/*
 * Reads and updates user account data through SQL Server stored procedures called with Dapper.
 * Each method opens its own connection from the sanitized string that the constructor stores. Four
 * readers call the same procedure, Tracker_RHA_GetAccountDetails, with one UserID parameter. The
 * Welderio readers map only its first result set, while the Aldavo readers also read a second
 * result set of group names into SecurityGroups. The sync and async pairs differ only in the
 * Dapper call style, and ConnectionString is the only state they share.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Trace.Clients.Tracker.Users.Models;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Users.DataAccess
{
    public class AccountDetailsDataAccess
    {
        public AccountDetailsDataAccess(string connString)
        {
            ConnectionString = connString.SanitizeConnectionString();
        }
        /// <summary>
        /// This property is settable after construction, and a value assigned here is used as
        /// given, without the constructor's sanitizing step.
        /// </summary>
        public string ConnectionString { get; set; }

        internal WelderioUserAccountData GetVctUserAccountDetails(string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            string sql = "Tracker_RHA_GetAccountDetails";
            // SingleOrDefault yields null when the procedure returns no row and throws when it
            // returns more than one, and nothing here catches that exception.
            return conn.Query<WelderioUserAccountData>(sql, new { UserID = userId}, commandType: CommandType.StoredProcedure).SingleOrDefault();
        }
        
        internal AldavoUserAccountData GetAldavoUserAccountDetails(string userId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Any exception is swallowed and turned into null, including SingleOrDefault
                // finding more than one row, so callers see a failure the same way as a missing
                // user.
                try 
                { 
                    string sql = "Tracker_RHA_GetAccountDetails";
                    // The grid reader must be read in result-set order: the account row first,
                    // then the group names.
                    using var multi = conn.QueryMultiple(sql, new { UserID = userId}, commandType: CommandType.StoredProcedure);
                    var user = multi.Read<AldavoUserAccountData>().SingleOrDefault();               
                    if (user == null) return null;
                    user.SecurityGroups = multi.Read<string>().ToList();
                    return user;
                }
                catch { return null;}
            }
        }

        /// <summary>
        /// Async form of the same read with the same single-row rule; unlike the Aldavo reader,
        /// exceptions propagate.
        /// </summary>
        internal async Task<WelderioUserAccountData> GetVctUserAccountDetailsAsync(string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            string sql = "Tracker_RHA_GetAccountDetails";
            return (await conn.QueryAsync<WelderioUserAccountData>(sql, new { UserID = userId}, commandType: CommandType.StoredProcedure)).SingleOrDefault();
        }
        internal async Task<AldavoUserAccountData> GetAldavoUserAccountDetailsAsync(string userId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                try 
                { 
                    string sql = "Tracker_RHA_GetAccountDetails";
                    // Only the batch start is awaited; the Reads after it are the sync forms and
                    // keep the same result-set order as the sync reader.
                    using var multi = await conn.QueryMultipleAsync(sql, new { UserID = userId}, commandType: CommandType.StoredProcedure);
                    var user = multi.Read<AldavoUserAccountData>().SingleOrDefault();
                    if (user == null) return null;
                    user.SecurityGroups = multi.Read<string>().ToList();
                    return user;
                }
                catch { return null;}
            }
        }

        /// <summary>
        /// This calls a separate procedure from the Aldavo readers. When no rows come back the list
        /// is empty, not null.
        /// </summary>
        public List<string> GetUserSecurityGroups(string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            string sql = "SecGroupMembers_RetrieveUser";
            return conn.Query<string>(sql, new { UserID = userId}, commandType: CommandType.StoredProcedure).ToList();
        }
        public void ClearPasswordChangeFlag(string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            string sql = "User_ClearPasswordChange";
            conn.Execute(sql, new { UserID = userId}, commandType: CommandType.StoredProcedure);
        }
        /// <summary>
        /// Returns 0, the int default, when the procedure yields no row, so that case cannot be
        /// told apart from a real ID of 0. More than one row throws.
        /// </summary>
        public int GetTraceUserId(string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            string sql = "User_GetTraceUserId";
            return conn.Query<int>(sql, new { UserID = userId}, commandType: CommandType.StoredProcedure).SingleOrDefault();
        }
    }
}
