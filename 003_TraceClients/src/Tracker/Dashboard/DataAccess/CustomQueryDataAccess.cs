/*
 * Runs any SQL text the caller passes against the Server's AldavoDb connection and returns the
 * whole result set as a DataTable.
 */
namespace Trace.Clients.Tracker.Dashboard.DataAccess
{
    using System.Data.SqlClient;

    using Dapper;

    using LandaRen.Core.Servers;

    public class CustomQueryDataAccess
    {
        readonly Server _server;

        public CustomQueryDataAccess(Server server)
        {
            _server = server;
        }

        public System.Data.DataTable RunCustomQuery(string query)
        {
            using (var connection = new SqlConnection(_server.AldavoDb))
            using (var reader = connection.ExecuteReader(query, commandTimeout: 6000000))
            {
                var table = new System.Data.DataTable();
                // Load reads every row while the reader and connection are still open; both close
                // when the using blocks exit.
                table.Load(reader);
                return table;
            }
        }
    }
}
