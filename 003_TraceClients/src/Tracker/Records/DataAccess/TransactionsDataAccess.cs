/*
 * Reads and writes SQL Server records for transactions identified by an integer tracking number,
 * mostly through stored procedures called with Dapper plus one inline text query. The only state
 * the instance holds is the connection string, cleaned once at construction. Each method opens its
 * own SqlConnection, runs its commands, and disposes the connection before returning. Two methods
 * chain calls: AddSecurityGroup checks IsSecurityGroupAssigned before inserting, and
 * CreateTransaction runs a transaction insert and then a permissions assignment on one connection.
 * Reads return null, an empty list or a built-in default when no row comes back, as noted on each
 * method.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using Trace.Clients.Tracker.Patients.Models;
using Trace.Clients.Tracker.Records.Models;
using Trace.Common.Transactions;

namespace Trace.Clients.Tracker.Records.DataAccess
{
    public class TransactionsDataAccess
    {
        /// <summary>
        /// The string is passed through SanitizeConnectionString once here, so every connection
        /// opened later by this instance uses the same processed value.
        /// </summary>
        public TransactionsDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        private string ConnectionString { get; }

        /// <summary>
        /// Starts from a not-snoozed result with no date and returns it unchanged when the
        /// procedure yields no row; if several rows come back, only the first is mapped onto
        /// SnoozeSetting by column name.
        /// </summary>
        public SnoozeSetting GetSnoozeStatus(int trackingNumber)
        {
            var result = new SnoozeSetting { IsSnoozed = false, DateSnooze = null };

            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "TransactionStatus_GetSnoozeStatus";
                var param = new { TrackingNumber = trackingNumber };
                result = conn.Query<SnoozeSetting>(sql, param, commandType: System.Data.CommandType.StoredProcedure)
                             .FirstOrDefault() ?? result;
            }

            return result;
        }

        /// <summary>
        /// The procedure receives the flag as IsSnooze and the date as SnoozeTime, not under the
        /// argument names; a null snoozeDate is sent as a database null.
        /// </summary>
        public void SetSnooze(int trackingNumber, bool isSetSnooze, DateTime? snoozeDate)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "TransactionStatus_SetSnooze";
                var param = new
                {
                    TrackingNumber = trackingNumber,
                    IsSnooze = isSetSnooze,
                    SnoozeTime = snoozeDate
                };
                conn.Execute(sql, param, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Runs two procedures in order on one open connection: the document transaction insert,
        /// then the permission assignment for the same tracking number, team and application code.
        /// They are separate commands with no enclosing SqlTransaction, so the first has already
        /// run when the second starts.
        /// </summary>
        public void CreateTransaction(ApplicationEnum application, string subType, int trackingNumber, string userId,
            string homeTeam, int serverId, string status = "Complete")
        {
            // Taken once so every date and time field in the insert carries the same local
            // instant.
            var now = DateTime.Now;
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "[dbo].[Import_CreateDocumentTransaction]";
                // AssignOperator is "N" only when the application is Vidiff and the subtype is
                // exactly "DM" (case-sensitive); every other pair sends "Y". DateReceived is eight
                // digits as year, month, day, and TimeReceived six digits on a 24-hour clock, so
                // 2:05:09 PM becomes "140509".
                var param = new
                {
                    TrackingNumber = trackingNumber,
                    TransactionType = Transaction.GetTransactionType(application),
                    TransactionSubtype = subType,
                    AssignOperator = application == ApplicationEnum.Vidiff && subType == "DM" ? "N" : "Y",
                    TransactionStatus = status,
                    OperatorId = userId,
                    ServerId = serverId,
                    TransactionDate = now,
                    DateReceived = now.ToString("yyyyMMdd"),
                    TimeReceived = now.ToString("HHmmss"),
                    TransactionApplCode = Transaction.GetRensavanAppCode(application),
                    HomeTeam = homeTeam,
                    DateCreated = now,
                    DateModified = now
                };

                conn.Execute(sql, param, commandType: System.Data.CommandType.StoredProcedure);

                // Uses TrackNo, TeamId and AppType as parameter names, with the same team and
                // application code that the insert above used.
                const string permissionsSql = "[dbo].[AssignPermissions]";
                var permissionsParam = new
                {
                    TrackNo = trackingNumber,
                    TeamId = homeTeam,
                    AppType = Transaction.GetRensavanAppCode(application)
                };

                conn.Execute(permissionsSql, permissionsParam, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Both tracking numbers come from the caller; this method does not allocate the new one,
        /// it only passes the pair to the duplication procedure.
        /// </summary>
        public void CreateAnnotatedTransaction(int originalTrackingNumber, int newTrackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "Annotation_Duplicate";
                var param = new
                {
                    OriginalTrackingNumber = originalTrackingNumber,
                    NewTrackingNumber = newTrackingNumber
                };
                conn.Execute(sql, param, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// The tracking number is sent as text under the parameter name trackingNumber, unlike the
        /// other calls in this class, which send it as an int.
        /// </summary>
        public void Print(int trackingNumber, string teamId, string userId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "Printer_AutoPrint";
                var param = new
                {
                    trackingNumber = trackingNumber.ToString(),
                    TeamId = teamId,
                    UserId = userId
                };
                conn.Execute(sql, param, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Returns null when the procedure yields no row, and SingleOrDefault throws if it yields
        /// more than one. Position is overwritten only when a value is supplied; otherwise it keeps
        /// whatever the mapping set.
        /// </summary>
        public CombinedTransactionItem GetCombineTransactionRow(int trackingNumber, int? position)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "Transaction_GetBasicTransInfo";
                var param = new { TrackingNumber = trackingNumber };

                var result = conn.Query<CombinedTransactionItem>(sql, param, commandType: System.Data.CommandType.StoredProcedure).SingleOrDefault();
                if (result != null && position != null)
                    result.Position = position.Value;
                return result;
            }
        }

        /// <summary>
        /// Builds one display row for a single patient within a transaction. Both joins are LEFT
        /// JOINs, so a transaction with no page or patient rows still returns a row filled with
        /// placeholders; a tracking number missing from VCTCommonData returns null. SingleOrDefault
        /// throws if the joins produce more than one row, for example two page rows for the same
        /// track and patient.
        /// </summary>
        public CombineTransactionPatientItem GetCombineTransactionRow(int trackingNumber, int patientNumber, int? position)
        {
            // Known TranType codes map to display names, and unknown codes pass through unchanged,
            // so 'CCD' and 'CCM' both become 'Voice/Auto-Record' while 'XYZ' stays 'XYZ'. Patient
            // fields prefer the HL7 column, then the plain column, then '---' or '1/1/1900'. Pages
            // defaults to 'All' when no page row matches, and PatientNumber echoes the parameter
            // rather than a column.
            const string sql = @"
SELECT 
	V.[TrackNo] as TrackingNumber,
	@PatientNumber as PatientNumber,
	V.[TranDate] as TransactionDate,
	CASE 
		WHEN V.[TranType] = 'SK' THEN 'PixCert'
		WHEN V.[TranType] = 'FC' THEN 'Fax Outbound'
		WHEN V.[TranType] = 'FCA' THEN 'Fax - Paper'
		WHEN V.[TranType] = 'FCI' THEN 'Fax Inbound'
		WHEN V.[TranType] = 'AV' THEN 'Voice/On-Demand'
		WHEN V.[TranType] = 'A' THEN 'Automated Call'
		WHEN V.[TranType] = 'MC' THEN 'Voice/Anywhere'
		WHEN V.[TranType] = 'CCM' THEN 'Voice/Auto-Record'
		WHEN V.[TranType] = 'CCD' THEN 'Voice/Auto-Record'
		WHEN V.[TranType] = 'FM' THEN 'Forms'
		WHEN V.[TranType] = 'SC' THEN 'VoiCentral'
		WHEN V.[TranType] = 'DOC' THEN 'Document'
		ELSE V.[TranType]
	END AS TransactionType,
	ISNULL(P.PageRange, 'All') AS Pages,
	COALESCE(D.[HL7_PatientName], D.[PatientName], '---') AS PatientName,
	COALESCE(D.[HL7_PatDOB], D.[PatDOB], '1/1/1900') AS PatientDob,
	COALESCE(D.[HL7_PatAccountNo], D.[PatAccountNo], '---') AS AccountNumber,
	COALESCE(D.[HL7_PatMRNo], D.[PatMRNo], '---') AS MRN
FROM [VCTCommonData] V
	LEFT JOIN VCPatientPages P
		ON P.TrackNo = V.TrackNo AND P.PatientNo = @PatientNumber
	LEFT JOIN [vVCPatientData] D
		ON D.TrackNo = V.TrackNo AND D.PatientNo = @PatientNumber
WHERE V.TrackNo=@TrackingNumber
";
            using (var conn = new SqlConnection(ConnectionString))
            {
                var param = new
                {
                    TrackingNumber = trackingNumber,
                    PatientNumber = patientNumber
                };

                var result = conn.Query<CombineTransactionPatientItem>(sql, param, commandType: System.Data.CommandType.Text).SingleOrDefault();
                if (result != null && position != null)
                    result.Position = position.Value;
                return result;
            }
        }

        /// <summary>
        /// The status integer is passed through unchecked; its meaning is decided by the procedure.
        /// </summary>
        internal void SetAutomatedDocumentIndexingStatus(int trackingNumber, int documentIndexingStatus)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "TransactionStatus_SetDocumentIndexingStatus";
                var param = new
                {
                    TrackingNumber = trackingNumber,
                    DocumentIndexingStatus = documentIndexingStatus
                };
                conn.Execute(sql, param, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Defaults to hiding; pass false to clear the flag with the same procedure.
        /// </summary>
        public void MarkAsHidden(int trackingNumber, bool isHidden = true)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "TransactionStatus_MarkHidden";
                var param = new
                {
                    TrackingNumber = trackingNumber,
                    IsHidden = isHidden
                };
                conn.Execute(sql, param, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Returns early when the group is already assigned, so repeated sequential calls for the
        /// same pair insert it once. The check and the insert use separate connections.
        /// </summary>
        public void AddSecurityGroup(int trackingNumber, string securityGroup)
        {
            if (IsSecurityGroupAssigned(trackingNumber, securityGroup))
                return;

            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "Security_InsertGroup";
                var param = new
                {
                    TrackNo = trackingNumber,
                    SecurityGroup = securityGroup
                };
                conn.Execute(sql, param, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Expects the procedure to return exactly one integer row; Single throws on zero or
        /// several rows, and any count above zero counts as assigned.
        /// </summary>
        public bool IsSecurityGroupAssigned(int trackingNumber, string securityGroup)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "Security_IsGroupAssigned";
                var param = new { TrackNo = trackingNumber, SecurityGroup = securityGroup };
                return conn.Query<int>(sql, param, commandType: System.Data.CommandType.StoredProcedure).Single() > 0;
            }
        }

        /// <summary>
        /// Only PatientNumber is read from the patient. A null patient throws
        /// NullReferenceException while the parameters are built, and the using block still
        /// disposes the connection.
        /// </summary>
        public void CopyTransaction(int trackingNumber, int splitTrackingNumber, PatientPrintElement patient)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "Transaction_DuplicateViaSplit";
                var param = new
                {
                    TrackNo = trackingNumber,
                    NewTrackNo = splitTrackingNumber,
                    PatientNumber = patient.PatientNumber
                };
                conn.Execute(sql, param, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Passes the source and target numbers as TrackingNumber and CopyTrackingNumber; no
        /// patient number is sent.
        /// </summary>
        public void CopyTransactionWithoutPatients(int trackingNumber, int copyTrackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "Transaction_DuplicateNoPatients";

                var param = new
                {
                    TrackingNumber = trackingNumber,
                    CopyTrackingNumber = copyTrackingNumber
                };

                conn.Execute(sql, param, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Records the pair of original and split tracking numbers in the lookup procedure; it does
        /// not create or copy the transaction itself.
        /// </summary>
        public void InsertSplitLookup(int trackingNumber, int splitTrackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "VCSplitLookup_InsertNew";
                var param = new
                {
                    TrackingNumber = trackingNumber,
                    NewTrackingNumber = splitTrackingNumber
                };
                conn.Execute(sql, param, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// A null dateTime is sent as a database null. This uses the same procedure and parameters
        /// as SetCompletedOnDateAsync.
        /// </summary>
        public void SetCompletedOnDate(int trackingNumber, DateTime? dateTime)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "TransactionStatus_SetCompletedOn";
                var param = new
                {
                    TrackingNumber = trackingNumber,
                    DateTransCompleted = dateTime
                };

                conn.Execute(sql, param, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        public async System.Threading.Tasks.Task SetCompletedOnDateAsync(int trackingNumber, DateTime? dateTime)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "TransactionStatus_SetCompletedOn";
                var param = new
                {
                    TrackingNumber = trackingNumber,
                    DateTransCompleted = dateTime
                };

                // The connection is disposed only after the awaited command completes, because the
                // await sits inside the using block.
                await conn.ExecuteAsync(sql, param, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        public void SetAsDone(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "Aldavo_SetAsDone";
                var param = new { TrackingNumber = trackingNumber };
                conn.Execute(sql, param, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// The window runs from midnight 180 days before today up to the current time. Called at 3
        /// PM, it covers 180 full days plus fifteen hours. The user id is sent as userId, named
        /// after the argument.
        /// </summary>
        public List<TransactionUserItem> GetUsersWithRecords(string userId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "Users_GetUsersWithTransactions";
                var now = DateTime.Now;
                var from = DateTime.Today.AddDays(-180);
                var param = new
                {
                    dateFrom = from,
                    dateTo = now,
                    userId
                };

                return conn.Query<TransactionUserItem>(sql, param, commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// QueryFirstOrDefault returns null when no row matches and ignores any rows after the
        /// first.
        /// </summary>
        public QualityUserItem GetQualityUserById(string userId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "User_GetNameDetail";
                var param = new { UserId = userId };
                return conn.QueryFirstOrDefault<QualityUserItem>(sql, param, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Unlike GetUsersWithRecords, the start keeps the time of day: called at 3 PM, the window
        /// begins at 3 PM 180 days earlier rather than at midnight.
        /// </summary>
        public List<QualityUserItem> GetQualityUsersWithAudioRecords(string userId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "Quality_GetUsersWithAudio";
                var now = DateTime.Now;
                var from = now.AddDays(-180);
                var param = new
                {
                    dateFrom = from,
                    dateTo = now,
                    userId
                };

                return conn.Query<QualityUserItem>(sql, param, commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Maps the first column of each returned row to an int, giving an empty list when the
        /// procedure returns no rows.
        /// </summary>
        public List<int> GetRelatedTransactions(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                const string sql = "Aldavo_GetBundledItems";
                var param = new { TrackingNumber = trackingNumber };
                return conn.Query<int>(sql, param, commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }
    }
}
