/*
 * Calls two stored procedures through Dapper, one per method, passing a user id or a security
 * group id with a tracking number, and opens a new SQL Server connection for each call.
 */
using Dapper;
using System.Data;
using System.Data.SqlClient;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions.DataAccess
{
    public class PermissionDataAccess
    {
        public PermissionDataAccess(string connectionString)
        {
            // The string is processed once here, so both methods reuse the same value.
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        private string ConnectionString { get; }

        public void EnsurePermissionUser(string userId, int trackingNumber)
        {
            using var connection = new SqlConnection(ConnectionString);
            // Dapper opens the closed connection for this call, and the using declaration disposes
            // it when the method returns.
            connection.Execute("Permissions_EnsureUser", new { UserId = userId, TrackingNumber = trackingNumber }, commandType: CommandType.StoredProcedure);
        }

        public void EnsurePermissionGroup(string secGroupId, int trackingNumber)
        {
            using var connection = new SqlConnection(ConnectionString);
            connection.Execute("Permissions_EnsureGroup", new { SecGroupId = secGroupId, TrackingNumber = trackingNumber }, commandType: CommandType.StoredProcedure);
        }
    }
}
