/*
 * Records imported files as transactions in SQL Server using Dapper, then indexes them to patients
 * and looks up visit and user IDs. Each method opens its own SqlConnection from the connection
 * string, which is passed through SanitizeConnectionString once in the constructor, so no other
 * state is shared between calls. CreateTransaction picks the path: a "DOC" type creates a document
 * transaction and assigns permissions, and any other type does the same and then adds a duration
 * record. Nothing is wrapped in a database transaction, so when a later call fails, the writes
 * already made stay in place.
 */
using Dapper;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Trace.Common.Transactions.Transcriptions;
using Trace.Integration.Import.BaseClasses;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Import.DataAccess
{
    public class DocumentTransactionDataAccess
    {
        /// <summary>
        /// Sent as AppCode to AssignPermissions after every transaction is created, audio ones
        /// included.
        /// </summary>
        const string TRANSACTION_APP = "DX";
        /// <summary>
        /// Compared to fileInfo.TransactionType with ordinal, case-sensitive string equality, so
        /// "doc" or null takes the audio path.
        /// </summary>
        const string TRANSACTION_DOC = "DOC";

        public string ConnectionString { get; set; }

        public DocumentTransactionDataAccess(string connectionString)
        {
            this.ConnectionString = connectionString.SanitizeConnectionString();
        }

        public void CreateTransaction(int trackingNumber, ImportFileInfo fileInfo)
        {
            // Only an exact "DOC" match avoids the extra duration record written by
            // CreateAudioTransaction.
            if (fileInfo.TransactionType == TRANSACTION_DOC)
            {
                CreateDocumentTransaction(trackingNumber, fileInfo);
            }
            else
            {
                CreateAudioTransaction(trackingNumber, fileInfo);
            }
        }

        void CreateDocumentTransaction(int trackingNumber, ImportFileInfo fileInfo)
        {
            // Taken once so FileLastWriteTime, PostDate, RecordingDate and RecordingTime all
            // agree; at 14:05:09, for example, RecordingTime becomes "140509".
            var now = DateTime.Now;
            using (var sqlConnection = new SqlConnection(this.ConnectionString))
            {
                // Both procedures run on the same connection object, and Dapper opens and closes
                // it around each call.
                sqlConnection.Execute("Aldavo.dbo.Import_CreateDocumentTransaction", new
                {
                    TranTrackingNumber = trackingNumber,
                    TranCode = fileInfo.TransactionType,
                    TranSubCode = fileInfo.TransactionSubType,
                    IscurTranMilestone = "Y",
                    TranStatus = fileInfo.TransactionStatus,
                    UserId = fileInfo.AssignmentUserID,
                    ServerIdAssigned = fileInfo.CurrentServer.ServerID,
                    FileLastWriteTime = now,
                    RecordingDate = now.ToString("yyyyMMdd"),
                    RecordingTime = now.ToString("HHmmss"),
                    TraceApplicationCode = fileInfo.TraceApplicationCode,
                    TeamId = fileInfo.AssignmentTeamID,
                    PostDate = now,
                    OrderDate = fileInfo.TransactionDate.Year > 1900 ? fileInfo.TransactionDate : now,
                    RelatedTransaction = fileInfo.RelatedTrackingNumber
                }, commandType: CommandType.StoredProcedure);

                // Runs after the create call because it grants permissions on that tracking number
                // for the assignment team.
                sqlConnection.Execute("Aldavo.dbo.AssignPermissions", new
                {
                    TranTrackingNumber = trackingNumber,
                    TranTeamID = fileInfo.AssignmentTeamID,
                    AppCode = TRANSACTION_APP
                }, commandType: CommandType.StoredProcedure);
            }
        }

        void CreateAudioTransaction(int trackingNumber, ImportFileInfo fileInfo)
        {
            // Audio transactions first get the full document creation and permissions, then the
            // duration record on a second connection.
            CreateDocumentTransaction(trackingNumber, fileInfo);
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                // Unlike the other procedures, this name has no database prefix, so it resolves
                // against the connection's default database.
                sqlConnection.Execute("TVA_CreateDurationRecord", new
                {
                    TranTrackingNumber = trackingNumber,
                    EDuration = fileInfo.RecordingDuration.ToString()
                }, commandType: CommandType.StoredProcedure);
            }
        }

        public void UpdateAudioTransactionDate(int trackingNumber, DateTime tranDate)
        {
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                // Sets TranDate and CreateDate to the same value for the row matched by TrackNo;
                // when no row matches, nothing changes and no error is raised.
                sqlConnection.Execute(@"UPDATE Aldavo.dbo.Aldavo SET TranDate = @RecordingDate, CreateDate = @RecordingDate WHERE TrackNo = @TrackingNumber", new
                {
                    TrackingNumber = trackingNumber,
                    RecordingDate = tranDate

                }, commandType: CommandType.Text);
            }
        }

        public void CloseTranscriptionRequest(int trackingNumber, int trackingNumberTranscript, TranscriptionStatus processingStatus, DateTime dateCompleted)
        {
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                // Links the request's tracking number to the transcript's tracking number and
                // records the final status and completion time.
                sqlConnection.Execute("TranscriptionRequests_Close", new
                {
                    TrackingNumber = trackingNumber,
                    RelatedTrackingNumber = trackingNumberTranscript,
                    TranscriptionStatus = (short)processingStatus,
                    DateCompleted = dateCompleted
                }, commandType: CommandType.StoredProcedure);
            }
        }

        internal void IndexEmptyPatient(int trackingNumber)
        {
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                // Calls the same procedure as IndexManualPatient but passes only the tracking
                // number, so every patient parameter is left to the procedure's defaults.
                sqlConnection.Execute("Aldavo.dbo.CreateVisit", new
                {
                    TrackingNumber = trackingNumber
                }, commandType: CommandType.StoredProcedure);
            }
        }

        internal void IndexHL7Patient(int trackingNumber, int visitId, int patientNumber, string userId)
        {
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                // Links the transaction to an existing visit found earlier, for example by
                // GetPatientHL7VisitID.
                sqlConnection.Execute("Aldavo.dbo.IndexToVisit", new
                {
                    TrackingNumber = trackingNumber,
                    VisitID = visitId,
                    PatientNumber = patientNumber,
                    UserId = userId

                }, commandType: CommandType.StoredProcedure);
            }
        }

        internal void IndexManualPatient(string lastName, string firstName, DateTime dob, string accountNumber, string mrn, int trackingNumber, int patientNumber, string userId)
        {
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                sqlConnection.Execute("Aldavo.dbo.CreateVisit", new
                {
                    PatientLastName = lastName,
                    PatientFirstName = firstName,
                    PatAcctNo = accountNumber,
                    MRN = mrn,
                    PatDOB = dob,
                    TrackingNumber = trackingNumber,
                    PatientNumber = patientNumber,
                    UserId = userId
                }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Returns 0 instead of throwing. This covers a failed connection or procedure and Single
        /// finding zero or several rows.
        /// </summary>
        internal int GetPatientHL7VisitID(string patientId, string accountNumber)
        {
            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    return sqlConnection.Query<int>("Aldavo.dbo.HL7_GetVisitID",
                   new
                   {
                       PatientID = patientId,
                       PatAcctNo = accountNumber

                   },
                   commandType: CommandType.StoredProcedure).Single();
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        internal int GetPatientHL7VisitIDByAccountNumberOnly(string accountNumber)
        {
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                // There is no catch here, so no matching row or several matching rows make Single
                // throw. isnull turns a null VisitID into 0 only when exactly one row exists.
                return sqlConnection.Query<int>(@"select isnull(VisitID, 0) from HL7_PatientVisit where PatAcctNo = @PatAcctNo",
               new
               {
                   PatAcctNo = accountNumber

               },
               commandType: CommandType.Text).Single();
            }
        }

        internal string GetUserIDByCallCopyDeviceAlias(string deviceAlias)
        {
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                // Single throws when the procedure returns no row or more than one, so an unknown
                // alias surfaces as an exception.
                return sqlConnection.Query<string>("Aldavo.dbo.CallCopy_GetUserIDByDeviceAlias",
                    new
                    {
                        DeviceAlias = deviceAlias

                    },
                    commandType: CommandType.StoredProcedure).Single();
            }
        }

        internal string GetUserIDByCallCopyDeviceID(string deviceId)
        {
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                // Same single-row rule as the alias lookup: an unmatched or ambiguous device ID
                // throws.
                return sqlConnection.Query<string>("Aldavo.dbo.CallCopy_GetUserIDByDeviceID",
                    new
                    {
                        DeviceID = deviceId
                    },
                    commandType: CommandType.StoredProcedure).Single();
            }
        }

        internal void SetCustomField(int trackingNumber, int patientNumber, int fieldId, string fieldStringValue)
        {
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                // FieldType 'T' goes with FieldStringValue, and FieldTextValue is always sent as
                // an empty string.
                sqlConnection.Execute("Custom.SetFieldValue", new
                {
                    TrackingNumber = trackingNumber,
                    PatientNumber = patientNumber,
                    FieldID = fieldId,
                    FieldType = 'T',
                    FieldStringValue = fieldStringValue,
                    FieldTextValue = string.Empty

                }, commandType: CommandType.StoredProcedure);
            }
        }
    }
}
