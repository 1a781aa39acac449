/*
 * Fetches one user's flag permissions for a hospital, department and team from a stored procedure,
 * in a blocking form and an awaitable form that send the same named parameters and both demand
 * exactly one result row.
 */
using Trace.Clients.Tracker.Users.Models;
using System;
using System.Linq;
using Dapper;
using System.Data.SqlClient;
using System.Data;
using System.Threading.Tasks;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Users.DataAccess
{
    public class PermissionsDataAccess
    {
        public PermissionsDataAccess(string conString)
        {
            ConnectionString = conString.SanitizeConnectionString();
        }
        public string ConnectionString { get; set; }


        internal PermissionsData GetUserPermissions(string hospitalId, string departmentId, string teamId, string userId)
        {
            PermissionsData permissions;
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // Parameters bind by name, so their order here need not match the method
                // signature.
                permissions = conn.Query<PermissionsData>("User_GetFlagPermissions", new { UserId = userId, DepartmentId = departmentId, TeamId = teamId, HospitalId = hospitalId }, commandType: CommandType.StoredProcedure).Single();
            }
            return permissions;
        }

        internal async Task<PermissionsData> GetUserPermissionsAsync(string hospitalId, string departmentId, string teamId, string userId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                var result = await conn.QueryAsync<PermissionsData>("User_GetFlagPermissions", new { UserId = userId, DepartmentId = departmentId, TeamId = teamId, HospitalId = hospitalId }, commandType: CommandType.StoredProcedure);
                // Single throws if the procedure returns no row or several; awaiting inside the
                // using keeps the connection open until the query finishes.
                return result.Single();
            }
        }
    }
}
