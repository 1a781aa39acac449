/*
 * Looks up FTP connection details for a server from the ServerInfo table and a credentials stored
 * procedure. The connection string is passed through SanitizeConnectionString once in the
 * constructor and then reused for every query. Each query opens and disposes its own
 * SqlConnection. Address lookups return an IpPort whose port is a literal 21. The credentials come
 * back through ref parameters filled from the procedure's output parameters.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace LandaRen.Core.Communication.DataAccess
{
    public class FtpDataAccess
    {
        #region "Constructor"

        public FtpDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        #endregion "Constructor"

        #region "Properties"

        private string ConnectionString { get; }

        #endregion "Properties"

        /// <summary>
        /// Returns null when no ServerInfo row matches serverId.
        /// </summary>
        public IpPort GetIpAddress(int serverId)
        {
            IpPort ipAddressPort = null;

            try
            {
                using (var conn = new SqlConnection(ConnectionString))
                {
                    // SingleOrDefault throws when more than one row matches, and that exception
                    // also falls into the catch below.
                    ipAddressPort = conn.Query<IpPort>(
                            @"SELECT IPAddressFtp as IPAddress, 21 as FTPPort FROM ServerInfo WHERE ServerId = @ServerId",
                            new { ServerId = serverId }).SingleOrDefault();
                }
            }
            catch
            {
                // Any exception from the first query, such as a missing IPAddressFtp column,
                // triggers this second query on the IPAddress column. An error here propagates to
                // the caller.
                using (var conn = new SqlConnection(ConnectionString))
                {
                    ipAddressPort = conn.Query<IpPort>(
                        @"SELECT IPAddress, 21 as FTPPort FROM ServerInfo WHERE ServerId = @ServerId",
                        new { ServerId = serverId }).SingleOrDefault();
                }
            }

            return
                ipAddressPort;
        }

        /// <summary>
        /// Access is sent as the enum member's name in ANSI text. The output sizes cap the username
        /// at 50 characters and the password at 255.
        /// </summary>
        public void GetServerCredentials(int serverId, CredentialTypeEnum access, ref string username, ref string password)
        {
            var p = new DynamicParameters();

            p.Add("ServerId", serverId, DbType.Int32, ParameterDirection.Input);
            p.Add("Access", access.ToString(), DbType.AnsiString, ParameterDirection.Input);
            p.Add("Username", dbType: DbType.String, direction: ParameterDirection.Output, size: 50);
            p.Add("Password", dbType: DbType.String, direction: ParameterDirection.Output, size: 255);

            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("dbo.GetCredentialsForServer", p, commandType: CommandType.StoredProcedure);
            }

            // Output parameter values only exist after Execute has run, so these reads must follow
            // the call. Nothing here catches errors, so a failure in the procedure propagates
            // before these assignments.
            username = p.Get<string>("Username");
            password = p.Get<string>("Password");
        }
    }

    /// <summary>
    /// Dapper fills IPAddress from the IPAddress column or alias, and FTPPort from the literal 21
    /// in the query.
    /// </summary>
    public class IpPort
    {
        public string IPAddress { get; set; }
        public int FTPPort { get; set; }
    }
}
