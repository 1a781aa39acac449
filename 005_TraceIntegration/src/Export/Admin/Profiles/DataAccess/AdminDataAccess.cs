/*
 * Runs one stored procedure that resubmits a transfer queue entry. It opens a new SQL Server
 * connection per call, using the connection string passed through SanitizeConnectionString once in
 * the constructor.
 */
using System.Data;
using System.Data.SqlClient;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export.Admin.Profiles.DataAccess
{
    public class AdminDataAccess
    {
        public AdminDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        public string ConnectionString { get; set; }

        public void ResubmitItem(int transferQueueId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                // Dapper sends the anonymous member transferQueueId as the procedure parameter of
                // that name.
                connection.Execute(@"TransferQueue_Resubmit",
                    new { transferQueueId },
                    commandType: CommandType.StoredProcedure);
            }
        }
    }
}
