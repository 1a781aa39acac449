/*
 * Reads and inserts Visit records with Dapper's async QueryAsync. Each method opens its own
 * SqlConnection from _connString and disposes it when the query completes. The single-row methods
 * call Single on the result, which throws InvalidOperationException unless exactly one row comes
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using System.Data.SqlClient;
using Trace.Integration.Lib.Api.Models;

namespace Trace.Integration.Lib.Api.Visits
{
    public class VisitsDataAccess
    {
        private string _connString { get; set; }
        public async Task<Visit> InsertVisitAsync(Visit visit)
        {
            var sql = @"


";
            using (var conn = new SqlConnection(_connString))
            {
               
                var result = await conn.QueryAsync<Visit>(sql);
                return result.Single();
            }
        }

        public async Task<Visit> SearchVisitAsync(int patientId, string acctNo)
        {
            var sql = @"


";
            using (var conn = new SqlConnection(_connString))
            {

                var result = await conn.QueryAsync<Visit>(sql);
                return result.Single();
            }
        }

        public async Task<IEnumerable<Visit>> GetAllVisitsForPatient(int patientId)
        {
            var sql = @"


";
            using (var conn = new SqlConnection(_connString))
            {

                // Dapper buffers results by default, so the returned sequence stays readable after
                // the connection is disposed.
                return await conn.QueryAsync<Visit>(sql);
            }
        }

        public async Task<Visit> GetVisitAsync(int visitId)
        {
            var sql = @"


";
            using (var conn = new SqlConnection(_connString))
            {
               
                var result = await conn.QueryAsync<Visit>(sql);
                return result.Single();
            }
        }
    }
}
