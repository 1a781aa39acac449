/*
 * Writes and reads transaction records through stored procedures, opening a new SQL connection for
 * each call. CreateTransaction routes on the transaction type. "DOC" creates a document
 * transaction and assigns permissions, and every other type does the same and then adds a
 * recording-duration record. RotateImage queues an image flip and writes an audit entry, while
 * IsRotationActionComplete reads a completion row for a tracking number. The lookup methods return
 * null when their procedure finds no row.
 */
using Dapper;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Trace.Common;
using Trace.Integration.Lib.Api.Models;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export.Transactions.DataAccess
{
    public class TransactionsDataAccess
    {
        private const string TRANSACTION_APP = "DX";
        private const string TRANSACTION_DOC = "DOC";

        public TransactionsDataAccess(string connectionString) 
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        private string ConnectionString { get; }

        /// <summary>
        /// Gets the Trace page map for the specified patient
        /// </summary>
        public string GetPatientPages(int trackingNumber, int patientNumber)
        {
            string result;

            using (var conn = new SqlConnection(ConnectionString))
            {
                // SingleOrDefault yields null when the procedure returns no row and throws if it
                // returns more than one.
                result = conn.Query<string>("VCPatientPages_Retrieve", new { TrackingNumber = trackingNumber, PatientNumber = patientNumber }, commandType: CommandType.StoredProcedure).SingleOrDefault();
            }

            return result;
        }

        public BasicTransactionInfo GetTransactionInfo(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<BasicTransactionInfo>("Transaction_GetBasicTransInfo", new { TrackNo = trackingNumber }, commandType: CommandType.StoredProcedure).SingleOrDefault();
            }
        }

        public void CreateTransaction(int trackingNumber, TransactionCreationInformation fileInfo, int serverId)
        {
            // The match is exact and case-sensitive, so a null or differently cased type takes the
            // audio branch.
            if (fileInfo.TransactionType == TRANSACTION_DOC)
            {
                CreateDocumentTransaction(trackingNumber, fileInfo, serverId);
            }
            else
            {
                CreateAudioTransaction(trackingNumber, fileInfo, serverId);
            }
        }

        private void CreateDocumentTransaction(int trackingNumber, TransactionCreationInformation fileInfo, int serverId)
        {
            // The clock is read once so the report date, its two string forms and the cutoff date
            // all agree.
            DateTime now = DateTime.Now;
            string sql = "Aldavo.dbo.Import_CreateDocumentTransaction";
            // The date and time strings use yyyyMMdd and 24-hour HHmmss. ClinicalDate keeps the
            // supplied transaction date only when its year is after 1900, so an unset date in year
            // 1 becomes now. TransType is passed through unchanged, so the audio path keeps its
            // own type.
            var args = new
            {
                TrackingNumber = trackingNumber,
                TransType = fileInfo.TransactionType,
                SubType = fileInfo.TransactionSubType,
                Encrypted = "Y",
                Status = fileInfo.TransactionStatus,
                UserId = fileInfo.AssignedUserId,
                TeamID = fileInfo.AssignedTeamId,
                ServerId = serverId,
                reportDate = now,
                reportDateString = now.ToString("yyyyMMdd"),
                reportTimeString = now.ToString("HHmmss"),
                TeamCode = fileInfo.TraceApplicationCode,
                CutoffDate = now,
                ClinicalDate = fileInfo.TransactionDate.Year > 1900 ? fileInfo.TransactionDate : now,
                RelatedTrackingNumber = fileInfo.RelatedTrackingNumber
            };
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Execute(sql, args, commandType: CommandType.StoredProcedure);
                // Permissions are assigned on the same connection only after the creation
                // procedure returns, with the assigned team as profile value and the fixed app
                // code DX.
                sql = "Aldavo.dbo.AssignPermissions";
                conn.Execute(sql, new { TrackingNumber = trackingNumber, ProfileValue = fileInfo.AssignedTeamId, AppCode = TRANSACTION_APP }, commandType: CommandType.StoredProcedure);
            }
        }

        internal bool IsRotationActionComplete(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // SingleOrDefault throws if the procedure returns more than one row, and yields
                // null, and so false, when it returns none.
                dynamic data = conn.Query("Interproc_IsImageAgentComplete", new { TrackingNumber = trackingNumber }, commandType: CommandType.StoredProcedure).SingleOrDefault();
                if(data == null)
                {
                    return false;
                }
                // Only a row with both Closed and Result equal to 1 counts as complete; any other
                // values give false.
                if (data.Closed == 1 && data.Result == 1)
                {
                    return true;
                }

                return false;
            }
        }

        internal void RotateImage(string userId, int trackingNumber, int degrees)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Queues an ImageAgent Flip request with the rotation degrees carried in Group and
                // status N, then records an audit entry with source 80, both on one connection in
                // that order.
                conn.Execute("InsertInterprocRecord", new { ClientInitials = "WeldeRio", Process = "ImageAgent", FunctionName = "Flip", Parameters = string.Empty, TrackNo = trackingNumber, Group = degrees, Status = "N" }, commandType: CommandType.StoredProcedure);
                conn.Execute("Auditing_Insert", new
                {
                    SourceId = (short)80,
                    DesktopAccessed = false,
                    UserId = userId,
                    TrackNo = trackingNumber,
                    AuditXml = "<Changes><Change group=\"Transaction\"/><Notes>Rotated transaction</Notes></Changes>"
                }, commandType: CommandType.StoredProcedure);
            }
        }

        private void CreateAudioTransaction(int trackingNumber, TransactionCreationInformation fileInfo, int serverId)
        {
            // The audio path first runs the whole document creation, permission assignment
            // included, on its own connection.
            CreateDocumentTransaction(trackingNumber, fileInfo, serverId);

            // The duration record is written afterwards on a second connection, with the duration
            // converted to a string.
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Add the recording duration using stored procedure
                conn.Execute("TVA_CreateDurationRecord", new { TrackNo = trackingNumber, RecordingDuration = fileInfo.RecordingDuration.ToString() }, commandType: CommandType.StoredProcedure);
            }
        }
    }
}
