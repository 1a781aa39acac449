/*
 * Writes one audit row by running the Auditing_Insert stored procedure through Dapper, with a
 * synchronous and an asynchronous form that send the same parameters. Each call opens its own
 * SqlConnection from the connection string stored at construction and disposes it when the using
 * block ends.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Xml;

using LandaRen.Core;
using LandaRen.Core.Utilities;

using Dapper;

namespace Trace.Common.Auditing.DataAccess
{
    public class AuditDataAccess
    {
        public AuditDataAccess(String conStr)
        {
            // The connection string goes through SanitizeConnectionString once here, and both
            // insert methods use the stored result.
            this.ConnectionString = conStr.SanitizeConnectionString();
        }

        private String ConnectionString { get; set; }

        public void InsertAuditEvent(AuditChangeType changeType, bool isChangingData, string userId, int? trackingNumber,
            ApplicationEnum? application, int? visitId, int? hl7VisitId, XmlNode xml)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // Dapper opens the closed connection for the call. Parameter names must match the
                // procedure's parameters, and the change type is sent as a short. Reading
                // xml.OuterXml means a null xml throws before the procedure runs.
                conn.Execute("Auditing_Insert",
                    new
                    {
                        ChangeType = (short)changeType,
                        IsChangingData = isChangingData,
                        UserId = userId,
                        TrackingNumber = trackingNumber,
                        Application = application,
                        VisitId = visitId,
                        Hl7VisitID = hl7VisitId,
                        AuditDetailsXml = xml.OuterXml
                    }, commandType: CommandType.StoredProcedure);
            }
        }
        public async Task InsertAuditEventAsync(AuditChangeType changeType, bool isChangingData, string userId,
            int? trackingNumber, ApplicationEnum? application, int? visitId, int? hl7VisitId, XmlNode xml)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // Sends the same parameter set as the synchronous form, so a change to
                // Auditing_Insert must be made in both methods.
                await conn.ExecuteAsync("Auditing_Insert",
                    new
                    {
                        ChangeType = (short)changeType,
                        IsChangingData = isChangingData,
                        UserId = userId,
                        TrackingNumber = trackingNumber,
                        Application = application,
                        VisitId = visitId,
                        Hl7VisitID = hl7VisitId,
                        AuditDetailsXml = xml.OuterXml
                    }, commandType: CommandType.StoredProcedure);
            }
        }

    }
}
