/*
 * Runs the physician stored procedures through Dapper, opening a new SqlConnection per call from
 * the stored connection string and disposing it when the call ends. Create and update pass a whole
 * Physician, so its properties become procedure parameters. The other calls pass anonymous objects
 * holding only the keys they need. Each call reads one scalar or one row from the result.
 */
using Dapper;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Data.SqlClient;
using Trace.Integration.Lib.Api.Models;

namespace Trace.Integration.Lib.Api.Physicians.Data
{
    public class PhysiciansDataAccess : IPhysiciansDataRepository
    {
        private string _connString { get; set; }

        public PhysiciansDataAccess(string connectionString)
        {
            _connString = connectionString;
        }


        public async Task<int> UpdatePhysicianAsync(Physician physician)
        {
            using (SqlConnection conn = new SqlConnection(_connString))
            {
                var query = await conn.QueryAsync<int>(
                    "API_Physicians_Update",
                    physician,
                    commandType: CommandType.StoredProcedure
                );

                // Single throws unless the procedure returns exactly one row, so both no result
                // and several results surface as exceptions.
                return query.Single();
            }
        }

        public async Task<int> CreatePhysicianAsync(Physician physician)
        {
            using (SqlConnection conn = new SqlConnection(_connString))
            {
                var query = await conn.QueryAsync<int>(
                    "API_Physicians_Create",
                    physician,
                    commandType: CommandType.StoredProcedure
                );

                return query.Single();
            }
        }

        public async Task<bool> HidePhysicianAsync(int physicianId)
        {
            var parameters = new { PhysicianId = physicianId };

            using (SqlConnection conn = new SqlConnection(_connString))
            {
                var query = await conn.QueryAsync<bool>(
                    "API_Physicians_Hide",
                    parameters,
                    commandType: CommandType.StoredProcedure
                );

                // Same exactly-one-row rule; the returned bool is read from that row.
                return query.Single();
            }
        }

        public async Task<Physician> GetPhysicianAsync(int physicianId)
        {
            var parameters = new { PhysicianId = physicianId };

            using (SqlConnection conn = new SqlConnection(_connString))
            {
                var query = await conn.QueryAsync<Physician>(
                    "API_Physicians_GetById",
                    parameters,
                    commandType: CommandType.StoredProcedure
                );

                // SingleOrDefault gives null when no physician has this id and throws if more than
                // one row comes back.
                return query.SingleOrDefault();
            }
        }

        public async Task<Physician> GetPhysicianByExternalIdAndFacilityIdAsync(Physician physician)
        {
            // Only ExternalId and FacilityId are read from the passed physician.
            var parameters = new { ExternalID = physician.ExternalId, FacilityID = physician.FacilityId };

            using (SqlConnection conn = new SqlConnection(_connString))
            {
                var query = await conn.QueryAsync<Physician>(
                    "API_Physicians_GetByExternalIdAndFacilityId",
                    parameters,
                    commandType: CommandType.StoredProcedure
                );

                // FirstOrDefault tolerates several rows for the same external id and facility id
                // pair and keeps the first; null means none matched.
                return query.FirstOrDefault();
            }
        }
    }
}
