/*
 * Runs the physician fax stored procedures through Dapper, opening one short-lived SqlConnection
 * per call, so an instance holds only the connection string and never shares an open connection.
 * Reads come back as FaxNameItem lists, and writes return nothing and let SQL exceptions reach the
 * caller.
 */
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Trace.Common.Physician.Models;

namespace Trace.Common.Physician.DataAccess
{
    public class PhysicianDataAccess
    {
        private readonly string connectionString;

        public PhysicianDataAccess(string connection)
        {
            connectionString = connection;
        }
        /// <summary>
        /// The query is buffered and materialized with ToList before the using block disposes the
        /// connection, and result columns map to FaxNameItem properties by name.
        /// </summary>
        internal List<FaxNameItem> GetFaxList()
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                return conn.Query<FaxNameItem>("Physician_GetFaxList", null,null, true, null, CommandType.StoredProcedure).ToList();
            }
        }

        public void InsertPhysicianFax(string physician, string fax)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                // The property names of the anonymous object become the procedure parameter names,
                // here physician and fax.
                conn.Execute("Physician_InsertFax", new
                {
                    physician, fax
                }, null, null, CommandType.StoredProcedure);

            }
        }

        internal void DeletePhysician(int physicianId)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Execute("Physician_Delete", new
                {
                    physicianId
                }, null, null, CommandType.StoredProcedure);
            }
        }
        public void UpdateFaxNumber(int physicianId, string fax)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                // The parameters are named physicianId and fax, and the affected-row count that
                // Execute returns is discarded.
                conn.Execute("Physician_UpdateFax", new
                {
                    physicianId,fax
                }, null, null, CommandType.StoredProcedure);

            }
        }
    }
}
