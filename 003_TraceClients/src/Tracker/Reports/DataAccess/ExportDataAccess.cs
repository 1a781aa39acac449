/*
 * Builds and runs the transfer-queue export query for one transfer profile and date range,
 * returning the rows as an in-memory DataTable. GetReport assembles the SQL text and splices in a
 * select fragment and a join fragment from two helpers that must agree on alias C and the DocType
 * column. Only the profile id and dates are bound as parameters; the custom field id is written
 * into the text as an integer.
 */
using System;
using System.ComponentModel;
using System.Data;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Reports.DataAccess
{
    public class ExportDataAccess
    {
        public ExportDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        public string ConnectionString { get; set; }

        /// <summary>
        /// Status codes outside 1 to 5 come out as UNKNOWN, and unlisted TranType values as Other.
        /// </summary>
        public DataTable GetReport(Guid transferProfileId, int? docTypeId, bool isDropdown, DateTime beginDate, DateTime endDate)
        {
            // The date window is half-open: rows created exactly at @EndDate are excluded, so
            // consecutive ranges never double-count. The inner joins drop queue rows with no
            // matching Aldavo or TeamMaster row.
            var sql = $@"SELECT
    Q.TransferQueueID,
	Q.DateCreated,
	Q.DateFailed,
	Q.DateProcessed,
	CASE
        WHEN Q.Status = 1 THEN 'New'
        WHEN Q.Status = 2 THEN 'Completed'
        WHEN Q.Status = 3 THEN 'Error'
        WHEN Q.Status = 4 THEN 'Rejected'
        WHEN Q.Status = 5 THEN 'Pending Iguana'
        ELSE 'UNKNOWN'
    END AS Status,
    Q.TransferNotes,
	Q.TrackingNumber,
	Q.PatientNumber,
    Q.PageCount,
	V.[AccountNumber],
	V.[MRN] as MRN,
    V.AdmitDate,
	V.[FullName] as PatientName,
	V.DOB,
	(SELECT CalcFullName2 FROM RHA WHERE RHA_ID = AI.UserID) as IndexedBy,
	IsNull(R.[CalcFullName2],'Automated') as SubmittedBy,
	T.Description as TransactionTeam,
	CASE VV.TranType
		WHEN 'SK' THEN 'PixCert'
		WHEN 'FC' THEN 'Fax Outbound'
		WHEN 'FCA' THEN 'Fax - Paper'
		WHEN 'FCI' THEN 'Fax Inbound'
		ELSE 'Other'
	END AS TransactionType
	{GetCustomFieldInclude(docTypeId, isDropdown)}
 FROM
	TransferQueue Q
	LEFT JOIN [PatientDataView] V
		ON V.TrackNo = Q.TrackingNumber AND V.PatientNo = Q.PatientNumber
	INNER JOIN Aldavo VV
		ON VV.TrackNo = V.TrackNo
	LEFT JOIN RHA R
		ON Q.UserID_SubmittedBy = R.RHA_ID
	INNER JOIN TeamMaster T
		ON T.Team = VV.TranTeam
	LEFT JOIN AuditIndexers AI
		ON Q.TrackingNumber = AI.TrackingNumber AND Q.PatientNumber = AI.PatientNumber
	{GetCustomFieldJoin(docTypeId, isDropdown)}
WHERE
	Q.TransferProfileID = @TransferProfileID
	AND Q.DateCreated >= @BeginDate
	AND Q.DateCreated < @EndDate
ORDER BY
	Q.DateCreated";

            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            using (var dr = conn.ExecuteReader(sql, new {BeginDate = beginDate, EndDate = endDate, TransferProfileID = transferProfileId}))
            {
                var tbl = new DataTable();
                // Load reads every row before the reader and connection are disposed, so the
                // returned table stays usable after the method returns.
                tbl.Load(dr);
                return tbl;
            }
            
        }

        /// <summary>
        /// Returns the join that defines alias C, or nothing without a field id. For example
        /// docTypeId 7 and isDropdown false join Custom.TextValue with C.FieldID=7; isDropdown true
        /// uses Custom.SelectValue instead.
        /// </summary>
        string GetCustomFieldJoin(int? docTypeId, bool isDropdown)
        {
            if (!docTypeId.HasValue) return string.Empty;

            if(!isDropdown)
                return "LEFT JOIN Custom.TextValue AS C ON C.TrackNo = Q.TrackingNumber AND C.PatientNo = Q.PatientNumber AND C.FieldID=" + docTypeId.Value;

            return "LEFT JOIN Custom.SelectValue AS C ON C.TrackNo = Q.TrackingNumber AND C.PatientNo = Q.PatientNumber AND C.FieldID=" + docTypeId.Value;
        }

        /// <summary>
        /// With no field id it still emits an empty-string DocType, so the result has the same
        /// columns either way.
        /// </summary>
        string GetCustomFieldInclude(int? docTypeId, bool isDropdown)
        {
            if (!docTypeId.HasValue) return ", '' AS DocType";

            if (!isDropdown)
                return ", C.[TextValue] as DocType";

            return ", C.[SelectValue] as DocType";
        }
    }
}
