/*
 * Reads and updates patient-to-transaction data in SQL Server through Dapper, mostly by calling
 * stored procedures with anonymous-object parameters. Each call opens its own connection and
 * disposes it before returning. Most instance methods use the connection string sanitized in the
 * constructor, while the static methods and RecordPatientReconciliation take a connection string
 * as an argument. The patient listing path builds its SQL text in BuildPatientListingSql, which
 * inserts one of two optional filter builders, then binds the search values as parameters. The
 * tracking-data path inserts a per-user list of custom-field columns and matching LEFT JOINs, each
 * built from its own GetCustomFieldList call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using Trace.Clients.Tracker.Records.Models;
using Trace.Common.Patients.Models;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Patients.DataAccess
{
    /// <summary>
    /// Data access for patient indexing, reconciliation, page ranges, photos and listings. An
    /// instance holds no state besides one connection string.
    /// </summary>
    public class PatientsDataAccess
    {
        /// <summary>
        /// The connection string is passed through SanitizeConnectionString once and kept. The
        /// instance methods other than RecordPatientReconciliation build their connections from
        /// this value.
        /// </summary>
        public PatientsDataAccess(string connStr)
        {
            ConnectionString = connStr.SanitizeConnectionString();
        }


        private string ConnectionString { get; }


        /// <summary>
        /// Returns true when the procedure's single integer result is non-zero. Single throws if
        /// the procedure returns no row or more than one, so the procedure has to yield exactly one
        /// value for the call to succeed.
        /// </summary>
        public bool IsVisitIndexedToTransaction(int? visitId, int? hl7VisitId, int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                var returnValue = conn.Query<int>("Patients_IsIndexedToVisit", new
                {
                    TrackingNumber = trackingNumber, HL7_VisitId = hl7VisitId, 
                    VisitId = visitId
                }, commandType: CommandType.StoredProcedure).Single();

                return returnValue != 0;
            }
        }


        public void RemovePatientFromTransaction(int trackingNumber, int patientNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("Patients_RemoveFromTransaction", new {TrackingNumber = trackingNumber,
                    PatientNumber = patientNumber}, commandType: CommandType.StoredProcedure);
            }
        }


        public async Task<List<PatientListMatchItem>> GetPatientOnlyListingAsync(PatientSearchItem searchItem,
            bool isHl7Server)
        {
            // The SQL text depends only on which search fields are set and on the server kind. All
            // values travel as parameters, not as text.
            var sql = BuildPatientListingSql(searchItem, isHl7Server);

            using (var conn = new SqlConnection(ConnectionString))
            {
                // DOB and AdmitDate fall back to DateTime.Now so the parameters always carry a
                // value. The fallback never filters anything, because the matching date condition
                // is only added to the SQL when that date HasValue.
                var data = await conn.QueryAsync<PatientListMatchItem>(sql, new
                {
                    PatientDob = searchItem.DOB ?? DateTime.Now,
                    AdmitDate = searchItem.AdmitDate ?? DateTime.Now,
                    UserID = searchItem.UserID,
                    BeginDate = searchItem.BeginDate,
                    EndDate = searchItem.EndDate,
                    FirstName = searchItem.FirstName,
                    LastName = searchItem.LastName,
                    MedicalRecordNumber = searchItem.MedicalRecordNumber,
                    AccountNumber = searchItem.AccountNumber,
                    SecurityGroups = searchItem.UserSecurityGroups.ToArray()
                });

                return data.ToList();
            }
        }


        /// <summary>
        /// Chooses between two query shapes. On an HL7 server the query runs inside an explicit
        /// transaction at READ UNCOMMITTED and inner-joins the patient view to the transaction
        /// table. Otherwise it starts from the core transaction view, left-joins patients and keeps
        /// only rows with a VisitID. In both shapes a row passes only if its transaction is in the
        /// date range and the user is linked to it, either directly by RHA_ID or through one of the
        /// supplied security groups. IsHL7Data is 1 exactly when HL7_VisitID is present.
        /// </summary>
        private string BuildPatientListingSql(PatientSearchItem searchItem, bool isHl7Server)
        {
            string query;

            if (isHl7Server)
            {
                // The filter fragment starts with "AND " whenever it is non-empty, so it is placed
                // straight after the date-range condition.
                query = 
        $@"
BEGIN TRANSACTION
SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED
SELECT DISTINCT
	CASE
		WHEN PD.HL7_VisitID is null THEN 0
		ELSE 1
	END AS IsHL7Data,
	PD.HL7_VisitID,
	PD.VisitID,
	PD.[LastName] as PatientLastName,
	PD.[FirstName] as PatientFirstName,
	PD.[MRN] as MedicalRecordNumber,
	PD.[DOB] as PatientDOB,
	PD.[PolicyNo] as InsuranceID,
	PD.[InsCompName] as InsuranceCompanyName,
	PD.[AdmitDate] as AdmitDate,
	PD.[AccountNumber],
	PD.[PrimaryPatID] as PrimaryPatientID
	FROM PatientDataView AS PD
		INNER JOIN Aldavo V
			ON PD.TrackNo = V.TrackNo
WHERE  (V.TranDate BETWEEN @BeginDate and @EndDate) {GetPatientSearchWhereClause(searchItem)}
		AND (
			EXISTS(SELECT 1 FROM [AldaVo].[dbo].[CoreTransactionRhaView] WHERE TrackNo = PD.TrackNo AND RHA_ID = @UserID AND TranDate BETWEEN @BeginDate and @EndDate)
			OR
            EXISTS(SELECT 1 FROM [AldaVo].[dbo].[CoreTransactionSecGroupView]  WHERE TrackNo = PD.TrackNo AND SecGroupID IN @SecurityGroups AND TranDate BETWEEN @BeginDate and @EndDate)
		)
		ORDER BY PD.LastName, PD.FirstName
COMMIT TRANSACTION";
            }
            else
            {
                // The PD.VisitID is not null condition drops transactions that the LEFT JOIN found
                // no patient row for.
                query = 
        $@"
SELECT DISTINCT
	CASE
		WHEN PD.HL7_VisitID is null THEN 0
		ELSE 1
	END AS IsHL7Data,
	PD.HL7_VisitID,
	PD.VisitID,
	PD.[LastName] as PatientLastName,
	PD.[FirstName] as PatientFirstName,
	PD.[MRN] as MedicalRecordNumber,
	PD.[DOB] as PatientDOB,
	PD.[PolicyNo] as InsuranceID,
	PD.[InsCompName] as InsuranceCompanyName,
	PD.[AdmitDate] as AdmitDate,
	PD.[AccountNumber],
	PD.[PrimaryPatID] as PrimaryPatientID
	FROM CoreTransactionDataView AS V
		LEFT JOIN PatientDataView PD
			ON PD.TrackNo = V.TrackNo
WHERE  (V.TranDate BETWEEN @BeginDate and @EndDate) AND (PD.VisitID is not null) {GetPatientSearchWhereClauseNoHl7(searchItem)}
		AND (
			EXISTS(SELECT 1 FROM [AldaVo].[dbo].[CoreTransactionRhaView]  WHERE TrackNo = V.TrackNo AND RHA_ID = @UserID AND TranDate BETWEEN @BeginDate and @EndDate)
			OR
            EXISTS(SELECT 1 FROM [AldaVo].[dbo].[CoreTransactionSecGroupView]  WHERE TrackNo = V.TrackNo AND SecGroupID IN @SecurityGroups AND TranDate BETWEEN @BeginDate and @EndDate)
		)
		ORDER BY PD.LastName, PD.FirstName";
            }

            return query;
        }


        private string GetPatientSearchWhereClauseNoHl7(PatientSearchItem item)
        {

            var builder = new StringBuilder();

            if (!string.IsNullOrEmpty(item.FirstName))
            {
                builder.Append(" (PD.FirstName LIKE @FirstName + '%')");
            }

            if (!string.IsNullOrEmpty(item.LastName))
            {
                // A separator is written only after an earlier condition, so the fragment never
                // opens with a bare AND before the leading one is inserted.
                if (builder.Length > 0)
                {
                    builder.Append("AND");
                }
                builder.Append(" (PD.LastName LIKE @LastName + '%')");

            }

            if (!string.IsNullOrEmpty(item.MedicalRecordNumber))
            {
                if (builder.Length > 0)
                {
                    builder.Append("AND");
                }
                builder.Append(" (PD.MRN LIKE @MedicalRecordNumber + '%')");
            }

            if (!string.IsNullOrEmpty( item.AccountNumber))
            {
                if (builder.Length > 0)
                {
                    builder.Append("AND");
                }
                builder.Append(" (PD.AccountNumber LIKE @AccountNumber + '%')");
            }

            if (item.AdmitDate.HasValue) 
            {
                if(builder.Length > 0)
                {
                    builder.Append("AND");
                }
                builder.Append(" (CONVERT(date, PD.AdmitDate) = CONVERT(date, @AdmitDate))");
            }

            if (item.DOB.HasValue)
            {
                if (builder.Length > 0)
                {
                    builder.Append("AND");
                }
                builder.Append(" (CONVERT(date, PD.DOB) = CONVERT(date, @PatientDob))");
            }
            // The leading AND is prepended last, once it is known that at least one condition
            // exists, so an empty search adds nothing to the query.
            if (builder.Length > 0)
            {
                builder.Insert(0, "AND ");
            }

            return builder.ToString();

        }


        /// <summary>
        /// Follows the same rules and produces the same output shape as
        /// GetPatientSearchWhereClauseNoHl7, but uses bracketed column names. This version feeds
        /// the HL7 query.
        /// </summary>
        private string GetPatientSearchWhereClause(PatientSearchItem item)
        {

            var builder = new StringBuilder();

            if (!string.IsNullOrEmpty(item.FirstName))
            {
                builder.Append(" (PD.[FirstName] LIKE @FirstName + '%')");
            }

            if (!string.IsNullOrEmpty(item.LastName))
            {
                if (builder.Length > 0)
                {
                    builder.Append("AND");
                }
                builder.Append(" (PD.[LastName] LIKE @LastName + '%')");

            }

            if (!string.IsNullOrEmpty(item.MedicalRecordNumber))
            {
                if (builder.Length > 0)
                {
                    builder.Append("AND");
                }
                builder.Append(" (PD.[MRN] LIKE @MedicalRecordNumber + '%')");
            }

            if (!string.IsNullOrEmpty( item.AccountNumber))
            {
                if (builder.Length > 0)
                {
                    builder.Append("AND");
                }
                builder.Append(" (PD.[AccountNumber] LIKE @AccountNumber + '%')");
            }

            if (item.AdmitDate.HasValue) 
            {
                if(builder.Length > 0)
                {
                    builder.Append("AND");
                }
                builder.Append(" (CONVERT(date, PD.AdmitDate) = CONVERT(date, @AdmitDate))");
            }

            if (item.DOB.HasValue)
            {
                if (builder.Length > 0)
                {
                    builder.Append("AND");
                }
                builder.Append(" (CONVERT(date, PD.DOB) = CONVERT(date, @PatientDob))");
            }
            if (builder.Length > 0)
            {
                builder.Insert(0, "AND ");
            }

            return builder.ToString();
        }



        public DataTable GetPatientTrackingData(string userId, string[] secGroupList, int? visitId, int? hl7VisitId)
        {
            var sql =   
            $@"
BEGIN TRANSACTION
SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED
DECLARE @TraceUserId int = (SELECT TraceUserId FROM RHA WHERE RHA_ID = @UserId);
SELECT TOP 5000
	CD.TrackNo as [Tracking #],
	VC.PatientNo as [Patient #],
	CD.TranType,
	CASE
        WHEN CD.TranType = 'DOC' THEN 'Document'
        WHEN CD.TranType IN ('FC', 'FCI', 'FCA') THEN 'Fax'
        WHEN CD.TranType IN ('CCM', 'AV', 'CCM') THEN 'Trace Voice'
        WHEN CD.TranType = 'SK' THEN 'PixCert'
    END AS [Transaction Type],
	CD.TranDate as [Transaction Date],
	TT.[Description] as [Team],
    CASE
        WHEN CD.ArchiveStatus = 1
            THEN 1
            ELSE 0
    END AS IsArchived
	{BuildCustomFieldSelectClause(userId)}
	,
    CASE
        WHEN permission.PermissionCount > 0 THEN 'Yes'
        ELSE 'No'
    END AS HasPermission
FROM [AldaVo].[dbo].[VCPatient] VC
    CROSS APPLY
    (
	    SELECT (SELECT COUNT(1)
                    FROM VCSecGroup
                    WHERE VCSecGroup.TrackNo = VC.TrackNo AND VCSecGroup.SecGroupMasterID IN (SELECT SecGroupMasterId FROM SecGroupMembers WHERE TraceUserID = @TraceUserId))
            + (SELECT COUNT(1)
                    FROM VCRHA WHERE VCRHA.TrackNo = VC.TrackNo AND VCRHA.TraceUserId = @TraceUserId) As PermissionCount
    ) permission
    INNER JOIN Aldavo CD
	    ON VC.TrackNo = CD.TrackNo
    INNER JOIN TeamMaster TT
	    ON TT.Team = CD.TranTeam
	    {BuildCustomFieldJoinClause(userId)}
WHERE
		VisitID = @VisitID AND
        CD.IsHidden = 0 AND
        CD.[Status] <> 'FC-DEAD' AND
		CD.TrackNo is not null
	ORDER BY CD.TranDate DESC
COMMIT TRANSACTION";

            // The visit searched is visitId when present, else hl7VisitId, which then has to have
            // a value. DataTable.Load reads the whole result before the reader and connection are
            // disposed.
            using (var conn = new SqlConnection(ConnectionString))
            using (var reader = conn.ExecuteReader(sql, new
            {
                VisitId = visitId ?? hl7VisitId.Value,
                UserId = userId
            }))
            {
                var dt = new DataTable();
                dt.Load(reader);

                return dt;
            }
        }


        /// <summary>
        /// Returns the account number for an HL7 visit, or null when no row matches.
        /// SingleOrDefault throws if more than one row matches.
        /// </summary>
        internal string GetAccountNumber(int hl7VisitId)
        {
            const string sql = @"SELECT [PatAcctNo] FROM [aldavo].[dbo].[HL7_PatientVisit] WHERE [VisitID] = @hl7VisitId;";
            using (var conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<string>(sql, new { hl7VisitId }).SingleOrDefault();
            }
        }


        /// <summary>
        /// Calls the main search procedure with quote-escaped text criteria, then filters the
        /// returned rows in memory.
        /// </summary>
        public List<PatientSearchMatchItem> SearchForReconcileEligiblePatients(PatientQuery query, string userId, 
            bool isReconcilingManualPatient)
        {
            List<PatientSearchMatchItem> data;

            using (var conn = new SqlConnection(ConnectionString))
            {
                data = conn.Query<PatientSearchMatchItem>("SearchPatients_Main", new
                {
                    FirstName = query.FirstName.EscapeQuotes(),
                    LastName = query.LastName.EscapeQuotes(),
                    MedicalRecordNumber = query.MedicalRecordNumber.EscapeQuotes(),
                    AccountNumber = query.AccountNumber.EscapeQuotes(),
                    DOB = query.Dob,
                    UserId = userId,
                    InsuranceId = query.InsuranceID.EscapeQuotes(),
                    PayerName = query.Payer.EscapeQuotes()
                }, commandType: CommandType.StoredProcedure).ToList();
            }

            // Both flags are evaluated. When both are true, only rows without an HL7 visit are
            // dropped, so UNASSIGNED accounts stay selectable for manual reconciliation.
            if (GlobalVar.ServerSettings.IsPatientManualUnassignedEnabled & isReconcilingManualPatient)
            {
                return data.Where(e => e.HL7_VisitID.HasValue).ToList();
            }

            // By default, a row needs an HL7 visit and an account number other than the literal
            // UNASSIGNED.
            return data.Where(e => e.HL7_VisitID.HasValue && e.PatAcctNo != "UNASSIGNED").ToList();
        }


        /// <summary>
        /// A null or empty association string deletes the stored page range for the patient instead
        /// of storing an empty value. Any other string replaces the stored range.
        /// </summary>
        public void SetPatientPageRange(int trackingNumber, int patientNumber, string pageAssociations)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                if (string.IsNullOrEmpty(pageAssociations))
                {
                    conn.Execute("VCPatientPages_Delete", new {TrackingNumber = trackingNumber,
                        PatientNumber = patientNumber}, commandType: CommandType.StoredProcedure);
                }
                else
                {
                    conn.Execute("VCPatientPages_Update", new
                    {
                        TrackingNumber = trackingNumber,
                        PatientNumber = patientNumber,
                        PageAssociations = pageAssociations
                    }, commandType: CommandType.StoredProcedure);
                }
            }
        }


        /// <summary>
        /// Returns the stored page range with surrounding whitespace trimmed. It returns null when
        /// the procedure gives no row, and an empty string is returned unchanged.
        /// </summary>
        public string PatientPageRangeFound(int trackingNumber, int patientNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                var rangeMatch = conn.Query<string>("VCPatientPages_Retrieve", new
                {
                    TrackingNumber = trackingNumber,
                    PatientNumber = patientNumber
                }, commandType: CommandType.StoredProcedure).SingleOrDefault();

                if (!string.IsNullOrEmpty(rangeMatch))
                {
                    rangeMatch = rangeMatch.Trim();
                }

                return rangeMatch;
            }
        }


        /// <summary>
        /// Points the patient entry on the transaction at the given HL7 visit.
        /// </summary>
        public void ReconcilePatientToHl7(int trackingNumber, int hl7VisitId, int patientNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("Patients_SetVisitToHL7", new {TrackingNumber = trackingNumber,
                    HL7_VisitID = hl7VisitId, PatientNumber = patientNumber}, commandType: CommandType.StoredProcedure);
            }
        }


        /// <summary>
        /// Writes to the database named by apConnectionString, not this instance's. Any failure is
        /// logged and swallowed, so a history write error never reaches the caller.
        /// </summary>
        public void RecordPatientReconciliation(int trackingNumber, int patientNumber, int oldVisitId, int newVisitId,
             string apConnectionString)
        {
            try
            {
                using (var conn = new SqlConnection(apConnectionString))
                {
                    conn.Execute("ReconciliationHistory_Insert", new {TrackingNumber = trackingNumber,
                        PatientNumber = patientNumber, OldVisitID = oldVisitId , NewVisitID = newVisitId},
                        commandType: CommandType.StoredProcedure);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.TraceConnect, "PatientsDataAccess.RecordPatientReconciliation",
                    "Failed to write reconciliation history; see exception.", trackingNumber, ex);
            }
        }


        /// <summary>
        /// Casts the procedure's first integer to ApplicationEnum. With no rows, FirstOrDefault
        /// gives 0, which is cast as is. Any exception, including a connection failure, is returned
        /// as ApplicationEnum.Undefined instead of being thrown.
        /// </summary>
        public static ApplicationEnum GetIndexingApplicationId(int trackingNumber, int patientNumber,
            string connectionString)
        {
            try
            {
                using (var conn = new SqlConnection(connectionString))
                {
                    var rawAppId = conn.Query<int>("VCPatient_GetIndexingApplicationId", new
                    {
                        TrackingNumber = trackingNumber,
                        PatientNumber = patientNumber
                    }, commandType: CommandType.StoredProcedure).FirstOrDefault();

                    return (ApplicationEnum) rawAppId;
                }
            }
            catch
            {
                return ApplicationEnum.Undefined;
            }
        }


        /// <summary>
        /// Returns true when the first returned count is positive. No rows gives 0 and therefore
        /// false. Unlike the two history writers, this method lets exceptions reach the caller.
        /// </summary>
        public static bool IsPatientIndexingReconciled(int trackingNumber, int patientNumber, string apConnectionString)
        {
            using (var conn = new SqlConnection(apConnectionString))
            {
                var isReconciled =
                    conn.Query<int>("ReconciliationHistory_IsReconciled", new
                    {
                        TrackingNumber = trackingNumber,
                        PatientNumber = patientNumber
                    }, commandType: CommandType.StoredProcedure).FirstOrDefault();

                return isReconciled > 0;
            }
        }


        /// <summary>
        /// Writes to the database given by apConnectionString. Failures are logged and swallowed,
        /// as in RecordPatientReconciliation.
        /// </summary>
        public static void RecordPatientEditHistory(int trackingNumber, int patientNumber, int visitId,
            string apConnectionString)
        {
            try
            {
                using (var conn = new SqlConnection(apConnectionString))
                {
                    conn.Execute("DocumentIndexingEditHistory_Insert", new {TrackingNumber = trackingNumber,
                        PatientNumber = patientNumber, VisitID = visitId},
                        commandType: CommandType.StoredProcedure);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.TraceConnect, "PatientsDataAccess.RecordPatientEditHistory",
                    "Failed to write patient edit history; see exception.", trackingNumber, ex);
            }
        }


        /// <summary>
        /// Either identifier may be null; the procedure receives both. Single requires the
        /// procedure to return exactly one row.
        /// </summary>
        public bool IsPhotoAvailable(int? visitId, int? hl7VisitId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                var isAvailable = conn.Query<int>("PatientPhoto_IsPhotoAvailable", new
                {
                    VisitId = visitId,
                    HL7_VisitId = hl7VisitId
                }, commandType: CommandType.StoredProcedure).Single();

                return isAvailable != 0;
            }
        }


        /// <summary>
        /// mimeType is set to image/jpeg before the query runs, so callers receive it even when no
        /// photo row exists and the returned bytes are null.
        /// </summary>
        public byte[] GetPatientPhoto(int? visitId, int? hl7VisitId, out string mimeType)
        {
            mimeType = "image/jpeg";

            using (var conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<byte[]>("PatientPhoto_GetPhoto", new
                {
                    VisitId = visitId,
                    HL7_VisitId = hl7VisitId
                }, commandType: CommandType.StoredProcedure).SingleOrDefault();
            }
        }


        /// <summary>
        /// When no row is returned, the result is default(DateTime), which is DateTime.MinValue,
        /// rather than an error.
        /// </summary>
        public DateTime GetPatientPhotoDate(int? visitId, int? hl7VisitId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<DateTime>("PatientPhoto_GetPhotoDate", new
                {
                    VisitId = visitId,
                    HL7_VisitId = hl7VisitId
                }, commandType: CommandType.StoredProcedure).SingleOrDefault();
            }
        }


        /// <summary>
        /// Loads the procedure's result into a DataTable so callers can read whatever columns it
        /// returns.
        /// </summary>
        public DataTable GetPatientSplitFaxData(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            using (var reader = conn.ExecuteReader("Patients_GetSplitImageData", new
            {
                TrackingNumber = trackingNumber
            }, commandType: CommandType.StoredProcedure))
            {
               var dt = new DataTable();
               dt.Load(reader);

               return dt;
            }
        }


        /// <summary>
        /// Produces one ",CSTn.&lt;value column&gt; AS [FieldName]" entry per custom field. Each
        /// entry starts with a comma so it follows the IsArchived column. Closing brackets in the
        /// name are doubled so the name stays one bracketed identifier. Types A and D both read
        /// DateValue, and S and L both read SelectValue. Example: a T field then an N field give
        /// ",CST0.TextValue AS [..],CST1.NumberValue AS [..]". An unknown type throws
        /// InvalidEnumArgumentException, so the whole tracking query fails.
        /// </summary>
        private string BuildCustomFieldSelectClause(string userId)
        {
            var builder = new StringBuilder();

            List<CustomFieldItem> fields = GetCustomFieldList(userId);

            // This counter becomes the alias suffix and advances once per field, in step with the
            // counter in BuildCustomFieldJoinClause.
            var additionalCoumnNo = 0;
            foreach (var item in fields)
            {
                builder.Append(",");

                var columnName = item.FieldName?.Replace("]", "]]");

                switch (item.FieldType)
                {
                    case "T":
                        builder.AppendFormat("CST{0}.TextValue AS [{1}]", additionalCoumnNo, columnName);
                        break;
                    case "A":
                    case "D":
                        builder.AppendFormat("CST{0}.DateValue AS [{1}]", additionalCoumnNo, columnName);
                        break;
                    case "B":
                        builder.AppendFormat("CST{0}.BoolValue AS [{1}]", additionalCoumnNo, columnName);
                        break;
                    case "S":
                    case "L":
                        builder.AppendFormat("CST{0}.SelectValue AS [{1}]", additionalCoumnNo, columnName);
                        break;
                    case "N":
                        builder.AppendFormat("CST{0}.NumberValue AS [{1}]", additionalCoumnNo, columnName);
                        break;
                    default:
                        throw new InvalidEnumArgumentException("Unexpected custom field type passed in");
                }

                additionalCoumnNo++;
            }

            return builder.ToString();
        }


        /// <summary>
        /// Emits one LEFT JOIN per custom field to the value table for its type, keyed by
        /// transaction, patient and FieldID. A patient without a stored value still appears, with
        /// NULL in that column. The aliases CST0, CST1 and so on follow list order, matching the
        /// select clause as long as both GetCustomFieldList calls return the fields in the same
        /// order.
        /// </summary>
        private string BuildCustomFieldJoinClause(string userId)
        {
            var builder = new StringBuilder();

            List<CustomFieldItem> fields = GetCustomFieldList(userId);

            var additionalCoumnNo = 0;
            foreach (var item in fields)
            {
                switch (item.FieldType)
                {
                    case "T":
                        builder.AppendFormat(
                            " LEFT JOIN Custom.TextValue AS CST{0} ON VC.TrackNo = CST{0}.TrackNo AND CST{0}.FieldID = {1} AND VC.PatientNo = CST{0}.PatientNo",
                            additionalCoumnNo, item.FieldID);
                        break;
                    case "A":
                    case "D":
                        builder.AppendFormat(
                            " LEFT JOIN Custom.DateValue AS CST{0} ON VC.TrackNo = CST{0}.TrackNo AND CST{0}.FieldID = {1} AND VC.PatientNo = CST{0}.PatientNo",
                            additionalCoumnNo, item.FieldID);
                        break;
                    case "B":
                        builder.AppendFormat(
                            " LEFT JOIN Custom.BoolValue AS CST{0} ON VC.TrackNo = CST{0}.TrackNo AND CST{0}.FieldID = {1} AND VC.PatientNo = CST{0}.PatientNo",
                            additionalCoumnNo, item.FieldID);
                        break;
                    case "S":
                    case "L":
                        builder.AppendFormat(
                            " LEFT JOIN Custom.SelectValue AS CST{0} ON VC.TrackNo = CST{0}.TrackNo AND CST{0}.FieldID = {1} AND VC.PatientNo = CST{0}.PatientNo",
                            additionalCoumnNo, item.FieldID);
                        break;
                    case "N":
                        builder.AppendFormat(
                            " LEFT JOIN Custom.NumberValue AS CST{0} ON VC.TrackNo = CST{0}.TrackNo AND CST{0}.FieldID = {1} AND VC.PatientNo = CST{0}.PatientNo",
                            additionalCoumnNo, item.FieldID);
                        break;
                    default:
                        throw new InvalidEnumArgumentException("Unexpected custom field type passed in");
                }

                additionalCoumnNo++;
            }

            return builder.ToString();
        }


        /// <summary>
        /// Fetches the custom fields defined for the given user. Each of the two custom-field
        /// builders calls this separately, so one tracking query causes two lookups.
        /// </summary>
        internal List<CustomFieldItem> GetCustomFieldList(string rhaId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<CustomFieldItem>("Custom.GetFields", new
                {
                    RHA_ID = rhaId
                }, commandType: CommandType.StoredProcedure).ToList();
            }
        }
    }
}
