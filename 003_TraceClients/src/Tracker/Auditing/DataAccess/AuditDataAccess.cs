using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Trace.Clients.Tracker.Auditing.Models;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Auditing.DataAccess
{
    public class AuditDataAccess
    {
        /// <summary>
        /// The connection string is sanitized once here. Every query then opens and disposes its
        /// own SqlConnection from it.
        /// </summary>
        public AuditDataAccess(string conStr)
        {
            ConnectionString = conStr.SanitizeConnectionString();
        }

        /// <summary>
        /// The connection string to the Aldavo database
        /// </summary>
        string ConnectionString { get; set; }

        /// <summary>
        /// This method will return a list of all history changes made to calls.  The changes are broken down by tracking number.
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="outputMode"></param>
        /// <returns></returns>
        public DataTable GetByTrackingNumber(int trackingNumber, bool outputMode = false)
        {
            // Dapper opens the closed connection for the reader. The reader is fully loaded into
            // the table before the usings dispose it, so the returned DataTable holds no live
            // connection.
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            using (IDataReader reader = conn.ExecuteReader("Audit_GetByTrackingNumber", new { trackingNumber, showOnlyViewableFields = outputMode }, commandType: CommandType.StoredProcedure))
            {
                DataTable resultTable = new DataTable();
                // A procedure that returns no rows still yields an empty table, never null.
                resultTable.Load(reader);
                return resultTable;
            }
        } // end GetByTrackingNumber()

        public DataTable GetEmailTransactionHistory(int trackingNumber)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            using (IDataReader reader = conn.ExecuteReader("Audit_GetEmailHistory", new { trackingNumber }, commandType: CommandType.StoredProcedure))
            {
                DataTable resultTable = new DataTable();
                resultTable.Load(reader);
                return resultTable;
            }
        } // end GetEmailTransactionHistory()

        /// <summary>
        /// This method will return a list of changes to specific patient custom fields.  This method accepts the trackingNumber parameter, but does not actually filter on this field.
        /// Trace supports a feature that allows for sourcing a custom field to another patient with a tracking number.  When this happens, the historical values of the custom field should show,
        /// so we can not actually filter the history by tracking number.
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="patientNumber"></param>
        /// <returns></returns>
        public List<CustomFieldAuditData> GetCustomFieldHistory(int trackingNumber, int patientNumber)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // trackingNumber is sent to the procedure, but the results are not narrowed by it
                // here. Query buffers by default, and ToList hands back a list that outlives the
                // disposed connection.
                var resultData = conn.Query<CustomFieldAuditData>("Audit_GetCustomFieldHistory", new { trackingNumber, patientNumber }, commandType: CommandType.StoredProcedure);
                return resultData.ToList();
            }
        }
    }
}
