/*
 * Manages which security groups are linked to a transfer profile, using SQL Server stored
 * procedures called through Dapper. Each method opens its own connection from ConnectionString,
 * runs one procedure and disposes the connection, so calls share no connection or transaction.
 * Reads copy their rows into a list with ToList before the connection closes, and writes return
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export.Admin.Profiles.DataAccess
{
    public class TransferGroupPermissionsDataAccess
    {
        public TransferGroupPermissionsDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        public string ConnectionString { get; set; }

        public List<TransferGroupPermissionItem> GetGroups(Guid transferProfileId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                return connection.Query<TransferGroupPermissionItem>(@"TransferGroupPermissions_Retrieve",
                    new { transferProfileId },
                    commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Returns user rows for the profile from TransferGroupPermissions_RetrieveUsers. When the
        /// procedure returns no rows, the result is an empty list, not null.
        /// </summary>
        public List<TransferGroupPermissionUserItem> GetGroupUsers(Guid transferProfileId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                return connection.Query<TransferGroupPermissionUserItem>(@"TransferGroupPermissions_RetrieveUsers",
                    new { transferProfileId },
                    commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// The permission key is made here with Guid.NewGuid and is not returned, so a caller must
        /// call GetGroups again to learn it. Two calls with the same arguments send two different
        /// keys, and the procedure decides whether that creates a duplicate.
        /// </summary>
        public void Create(Guid transferProfileId, string securityGroupId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Execute(@"TransferGroupPermissions_Create",
                    new
                    {
                        transferGroupPermissionID = Guid.NewGuid(),
                        transferProfileId,
                        securityGroupId
                    },
                    commandType: CommandType.StoredProcedure);
            }
        }

        public void Delete(Guid transferGroupPermissionId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Execute(@"TransferGroupPermissions_Delete",
                    new
                    {
                        transferGroupPermissionId
                    },
                    commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Single throws unless the procedure returns exactly one row. Any nonzero value, such as 1
        /// or 2, means permitted, and 0 means not permitted.
        /// </summary>
        public bool IsUserPermitted(string userId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                return connection.Query<int>(@"TransferGroupPermissions_IsUserEnabled",
                    new
                    {
                        userId
                    },
                    commandType: CommandType.StoredProcedure).Single() != 0;
            }
        }
    }
}
