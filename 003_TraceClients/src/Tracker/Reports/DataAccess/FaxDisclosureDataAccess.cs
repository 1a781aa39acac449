/*
 * Runs the Reports_FaxDisclosure stored procedure for one account number and returns its rows as a
 * DataTable, opening a fresh connection from ConnectionString on each call.
 */
using System.Data;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Reports.DataAccess
{
    class FaxDisclosureDataAccess
    {
        public FaxDisclosureDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        public string ConnectionString { get; set; }

        public DataTable GetFaxDisclosures(string accountNumber)
        {
            
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            using (var dr = conn.ExecuteReader("Reports_FaxDisclosure", new { AccountNumber = accountNumber}, commandType: CommandType.StoredProcedure))
            {
                var tbl = new DataTable();
                // The table is filled before the reader and connection are disposed, so it
                // outlives both.
                tbl.Load(dr);
                return tbl;
            }

        }

    }
}
