/*
 * Reads and updates server records in SQL Server through Dapper: credentials come back through
 * stored-procedure output parameters, server lists and per-server details come from queries, and
 * the raw password byte columns can be read and overwritten. Every method opens and disposes its
 * own SqlConnection built from the connection string sanitized in the constructor, so calls share
 * no open connection and can run in any order. Two lookups first call a stored procedure and, if
 * that call throws for any reason, rerun the request as inline SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace LandaRen.Core.Servers.DataAccess
{
    public class ServerDataAccess
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServerDataAccess"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public ServerDataAccess(string connectionString)
        {
            // The string is sanitized once here, and every connection opened later uses the
            // sanitized form.
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        private string ConnectionString { get; set; }

        /// <summary>
        /// Gets the server credentials.
        /// </summary>
        /// <param name="serverId">The server identifier.</param>
        /// <param name="credential">The credential.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        public void GetServerCredentials(int serverId, CredentialTypeEnum credential, out string username, out string password)
        {
            var spName = "dbo.GetCredentialsForServer";
            var spParams = new DynamicParameters();
            // Access is sent as the enum member's name as ANSI text, so renaming an enum member
            // changes the value the procedure receives.
            spParams.Add("ServerId", serverId, DbType.Int32, ParameterDirection.Input);
            spParams.Add("Access", credential.ToString(), DbType.AnsiString, ParameterDirection.Input);
            // The sizes 20 and 255 are declared to the server as the lengths of the two output
            // strings.
            spParams.Add("Username", null, DbType.String, ParameterDirection.Output, 20);
            spParams.Add("Password", null, DbType.String, ParameterDirection.Output, 255);

            using (var db = new SqlConnection(ConnectionString))
            {
                db.Execute(spName, spParams, null, null, CommandType.StoredProcedure);
            }

            // Dapper fills the output values into spParams when the command completes, so reading
            // them after the connection is disposed works; a NULL output comes back as a null
            // string.
            username = spParams.Get<string>("Username");
            password = spParams.Get<string>("Password");
        }

        /// <summary>
        /// Gets the available servers.
        /// </summary>
        public List<AvailableServerInfo> GetAvailableServers(string[] releasePoints)
        {
            // Dapper expands the array into one parameter per element, so a two-element array
            // becomes a list of two parameters inside IN, and an empty array matches no rows.
            var query = "SELECT ServerName, ServerId, ReleasePoint FROM ServerInfo WHERE ReleasePoint in @ReleasePoints ORDER BY ServerName";
            using (var db = new SqlConnection(ConnectionString))
            {
                return db.Query<AvailableServerInfo>(query, new { ReleasePoints = releasePoints }).ToList();
            }
        }

        /// <summary>
        /// Gets the available servers.
        /// </summary>
        public List<AvailableServerInfo> GetAvailableServers(bool forserverSelection = false)
        {
            // With forserverSelection true, a LEFT JOIN to a second database supplies
            // ReleaseLabel, and servers with no match get an empty string. The false branch
            // selects no ReleaseLabel, so that property keeps its default value.
            var query = forserverSelection ? "SELECT si.ServerName, si.ServerId, si.ReleasePoint, ISNULL(ssi.traceDB_version, '') as ReleaseLabel FROM WeldeRio.dbo.ServerInfo si LEFT JOIN server_info.dbo.server_info ssi on si.ServerID = ssi.server_id ORDER BY ServerName" : "SELECT ServerName, ServerId, ReleasePoint FROM WeldeRio.dbo.ServerInfo ORDER BY ServerName";
            using (var db = new SqlConnection(ConnectionString))
            {
                return db.Query<AvailableServerInfo>(query).ToList();
            }
        }

        /// <summary>
        /// Gets the available servers.
        /// </summary>
        public List<AvailableServerInfo> GetAvailableServersWithState()
        {
            // Same as the unfiltered list except that State is also selected, which the other
            // queries leave at its default.
            var query = "SELECT ServerName, ServerId, ReleasePoint, State FROM ServerInfo ORDER BY ServerName";

            using (var db = new SqlConnection(ConnectionString))
            {
                return db.Query<AvailableServerInfo>(query).ToList();
            }
        }

        /// <summary>
        /// Gets the server info.
        /// </summary>
        /// <param name="serverId">The server identifier.</param>
        public List<ServerInfo> GetServerInfo(int serverId)
        {
            using (var db = new SqlConnection(ConnectionString))
            {
                // Any exception from the stored procedure, not only a missing one, sends the call
                // to the inline query below. An exception from that fallback query reaches the
                // caller.
                try
                {
                    return db.Query<ServerInfo>("ServerInfo_Retrieve", new { serverId }, commandType: CommandType.StoredProcedure).ToList();
                }
                catch
                {
                    var simpleQuery = @"SELECT [ServerId]
                                    ,[ServerName]
                                    ,[MachineName]
                                    ,[IPAddress]
                                    ,[FTPUserName]
                                    ,[FTPPassword]
                                    ,[FTPMode]
                                    ,[SQLUserID]
                                    ,[SQLPassword]
                                    ,[LocalTrackerVersion]
                                    ,[ReleasePoint]
                                    ,[SQLPort]
                                    ,[SQLInstance]
                                    ,[IPAddressDatabase]
                                    ,[IPAddressFtp]
                                FROM [dbo].[ServerInfo] WHERE ServerId = @ServerId";

                    return db.Query<ServerInfo>(simpleQuery, new { serverId }).ToList();
                }
            }
        }

        public List<AvailableServerInfo> GetUserAccessibleServers(string userId)
        {
            using (var db = new SqlConnection(ConnectionString))
            {
                try
                {
                    return db.Query<AvailableServerInfo>("RHAServers_Retrieve", new { UserId = userId }, commandType: CommandType.StoredProcedure).ToList();
                }
                catch
                {
                    // The fallback selects only ServerName and ServerId, so ReleasePoint stays at
                    // its default in these results.
                    var simpleQuery = @"SELECT S.ServerName, R.ServerId FROM rha_servers R INNER JOIN ServerInfo S ON R.ServerId = S.ServerId WHERE R.rha_id = @UserID";

                    return db.Query<AvailableServerInfo>(simpleQuery, new { UserId = userId }).ToList();
                }
            }
        }

        /// <summary>
        /// Gets the password bytes suitable for encryption key calls.
        /// </summary>
        /// <param name="serverId">The server identifier.</param>
        /// <param name="ftpPassword">The FTP password.</param>
        /// <param name="sqlPassword">The SQL password.</param>
        /// <returns>True if passwords exist for the referenced server.</returns>
        public bool GetPasswordBytes(int serverId, out byte[] ftpPassword, out byte[] sqlPassword)
        {
            var query = @"SELECT 
                              [FTPPassword]
                              ,[SQLPassword]
                          FROM [WeldeRio].[dbo].[ServerInfo] where ServerId = @ServerId";

            using (var db = new SqlConnection(ConnectionString))
            {
                // The row is dynamic, and SingleOrDefault throws if more than one row has this
                // ServerId.
                var result = db.Query(query, new { serverId }).SingleOrDefault();

                // True only means that a row exists: if both columns are NULL, the method still
                // returns true with two null arrays.
                if (result != null)
                {
                    // The dynamic columns are converted to byte[] at run time, which throws if a
                    // column does not hold binary data.
                    ftpPassword = result.FTPPassword;
                    sqlPassword = result.SQLPassword;
                    return true;
                }

                ftpPassword = null;
                sqlPassword = null;
                return false;
            }
        }

        /// <summary>
        /// Both password columns are overwritten together. The affected-row count is ignored, so an
        /// unknown ServerId updates nothing and raises no error.
        /// </summary>
        public void SetServerInfoPasswords(int destinationServerId, byte[] ftpPassword, byte[] sqlPassword)
        {
            var query = @"UPDATE [WeldeRio].[dbo].[ServerInfo]
                            SET [FTPPassword] = @FTPPassword
                                ,[SQLPassword] = @SQLPassword
                            WHERE ServerId = @ServerId";

            using (var db = new SqlConnection(ConnectionString))
            {
                db.Execute(query, new { FTPPassword = ftpPassword, SQLPassword = sqlPassword, ServerId = destinationServerId });
            }
        }

        internal bool GetHl7Status()
        {
            // The query returns 1 or 0, which maps to true exactly when HospitalSite_Lookup has at
            // least one row.
            var query = @"IF EXISTS ( SELECT TOP 1 HospitalID FROM HospitalSite_Lookup ) SELECT 1 ELSE SELECT 0";

            using (var db = new SqlConnection(ConnectionString))
            {
                return db.Query<bool>(query).Single();
            }
        }

        internal string GetReleaseLabel()
        {
            // ISNULL turns a NULL Version into an empty string. Single throws unless exactly one
            // TraceDB row exists.
            var query = @"SELECT ISNULL([Version], '') AS ReleaseLabel FROM WeldeRio.dbo.ProductVersionInfo WHERE AppCode = 'TraceDB'";

            using (var db = new SqlConnection(ConnectionString))
            {
                return db.Query<string>(query).Single();
            }
        }
    }
}
