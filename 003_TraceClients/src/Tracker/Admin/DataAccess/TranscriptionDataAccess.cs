/*
 * Files transcription requests, reads them back for reports, and keeps one autosaved draft
 * transcript per tracking number. Requests go through stored procedures, while the draft methods
 * send SQL text directly. The two GetReport overloads differ only in the procedure called and the
 * user filter, and both then fill ProcessingStatusText from the numeric status with the same
 * mapping. Draft calls follow a save, reload and delete cycle keyed on the tracking number, each
 * on its own connection.
 */
namespace Trace.Clients.Tracker.Admin.DataAccess
{
    using Dapper;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using LandaRen.Core.Utilities;
    using LandaRen.Tracker.Admin.DataAccess;

    public class TranscriptionDataAccess
    {
        public TranscriptionDataAccess(string connString)
        {
            // Sanitized once here; every method opens a new connection from the stored result.
            this.ConnectionString = connString.SanitizeConnectionString();
        }

        private string ConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// Automated transcription starts at status 13 (AutomatedTranscriptionSubmitted) and
        /// manual at 1. GetReport shows 13 as "Submitted For Automatic", as it shows 9. Blank or
        /// whitespace-only text fields are stored as null.
        /// </summary>
        public void SubmitRequest(int trackingNumber, string userId, bool isUsingIndexedPatient, string reason, double? amount, string notes, string patientName, string patientAccount, string payer, bool usingAutomatedTranscribe)
        {
            using (var conn = new SqlConnection(this.ConnectionString))
            {
                // EstimateAmount goes as null when amount has no value, and reason is passed
                // exactly as given, unlike the four text fields below it.
                conn.Execute("TranscriptionRequests_Create",
                new
                {
                    TrackingNumber = trackingNumber,
                    UserId = userId,
                    IsUsingIndexedPatient = isUsingIndexedPatient,
                    Reason = reason,
                    EstimateAmount = amount,
                    Notes = string.IsNullOrWhiteSpace(notes) ? null : notes,
                    PatientName = string.IsNullOrWhiteSpace(patientName) ? null : patientName,
                    PatientAccount = string.IsNullOrWhiteSpace(patientAccount) ? null : patientAccount,
                    Payer = string.IsNullOrWhiteSpace(payer) ? null : payer,
                    ProcessingStatus = usingAutomatedTranscribe ? 13 : 1
                },
                    commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Covers all users between the two dates; how the bounds are applied is decided inside the
        /// stored procedure.
        /// </summary>
        public List<TranscriptionItem> GetReport(DateTime beginDate, DateTime endDate)
        {
            using (var conn = new SqlConnection(this.ConnectionString))
            {
                // ToList reads all rows before the connection closes, and ForEach then sets each
                // item's display text in place on that list.
                var res = conn.Query<TranscriptionItem>("TranscriptionRequests_GetReport",
                    new
                    {
                        BeginDate = beginDate,
                        EndDate = endDate
                    },
                    commandType: CommandType.StoredProcedure).ToList();
                res.ForEach(item =>
                {
                    // Codes 10 and 11 repeat the texts of 2 and 3, so the text alone can't tell
                    // the two paths apart. 13 shares the text of 9, and any other code outside 1 to
                    // 11 gets "Unexpected Error".
                    switch (item.ProcessingStatus)
                    {
                        case 1: item.ProcessingStatusText = "Submitted";
                            break;
                        case 2: item.ProcessingStatusText = "In Progress";
                            break;
                        case 3: item.ProcessingStatusText = "Expecting Delivery";
                            break;
                        case 4: item.ProcessingStatusText = "Delivered";
                            break;
                        case 5: item.ProcessingStatusText = "Error With File";
                            break;
                        case 6: item.ProcessingStatusText = "Error Importing To Trace";
                            break;
                        case 7: item.ProcessingStatusText = "Error Sending Request";
                            break;
                        case 8: item.ProcessingStatusText = "Uploading To Server";
                            break;
                        case 9:
                        case 13: item.ProcessingStatusText = "Submitted For Automatic";
                            break;
                        case 10: item.ProcessingStatusText = "In Progress";
                            break;
                        case 11: item.ProcessingStatusText = "Expecting Delivery";
                            break;
                        default: item.ProcessingStatusText = "Unexpected Error";
                            break;
                    }
                });
                return res;
            }
        }

        /// <summary>
        /// Works like the other overload but limits rows to one user through
        /// TranscriptionRequests_GetUserReport.
        /// </summary>
        public List<TranscriptionItem> GetReport(DateTime beginDate, DateTime endDate, string userId)
        {
            using (var conn = new SqlConnection(this.ConnectionString))
            {
                var res = conn.Query<TranscriptionItem>("TranscriptionRequests_GetUserReport",
                    new
                    {
                        UserId = userId,
                        BeginDate = beginDate,
                        EndDate = endDate
                    },
                    commandType: CommandType.StoredProcedure).ToList();

                // This mapping must stay identical to the one in the other GetReport, or the two
                // reports will label the same status differently.
                res.ForEach(item =>
                {
                    switch (item.ProcessingStatus)
                    {
                        case 1: item.ProcessingStatusText = "Submitted";
                            break;
                        case 2: item.ProcessingStatusText = "In Progress";
                            break;
                        case 3: item.ProcessingStatusText = "Expecting Delivery";
                            break;
                        case 4: item.ProcessingStatusText = "Delivered";
                            break;
                        case 5: item.ProcessingStatusText = "Error With File";
                            break;
                        case 6: item.ProcessingStatusText = "Error Importing To Trace";
                            break;
                        case 7: item.ProcessingStatusText = "Error Sending Request";
                            break;
                        case 8: item.ProcessingStatusText = "Uploading To Server";
                            break;
                        case 9:
                        case 13: item.ProcessingStatusText = "Submitted For Automatic";
                            break;
                        case 10: item.ProcessingStatusText = "In Progress";
                            break;
                        case 11: item.ProcessingStatusText = "Expecting Delivery";
                            break;
                        default: item.ProcessingStatusText = "Unexpected Error";
                            break;
                    }
                });
                return res;
            }
        }

        /// <summary>
        /// Single expects the procedure to return exactly one row; zero or several rows throw
        /// InvalidOperationException rather than returning false.
        /// </summary>
        public bool IsRequested(int trackingNumber)
        {
            using (var conn = new SqlConnection(this.ConnectionString))
            {
                return conn.Query<bool>("TranscriptionRequests_IsRequested",
                new
                {
                    TrackingNumber = trackingNumber
                },
                    commandType: CommandType.StoredProcedure).Single();
            }
        }

        public void AutoSaveTranscriptionDraft(int trackingNumber, string transcription)
        {
            // Works as an upsert: an existing draft for the tracking number is overwritten,
            // otherwise a row is inserted, so repeated autosaves keep at most one draft per
            // number.
            string autosaveScript = @"IF EXISTS (SELECT 1 FROM AutosaveTranscriptDrafts WHERE TrackingNumber = @TrackingNumber)
BEGIN
    UPDATE AutosaveTranscriptDrafts SET DraftTranscription = @Transcription WHERE TrackingNumber = @TrackingNumber
END
ELSE
BEGIN
    INSERT INTO AutosaveTranscriptDrafts (TrackingNumber, DraftTranscription) VALUES (@TrackingNumber, @Transcription)
END";

            using (var conn = new SqlConnection(this.ConnectionString))
            {
                conn.Execute(autosaveScript,
                    new { TrackingNumber = trackingNumber, Transcription = transcription });
            }
        }

        public string ReloadDraftTranscription(int trackingNumber)
        {
            // Reads from the AppPerformance database named in full, whatever the connection's
            // default database is.
            const string loadScript = @"SELECT [DraftTranscription] FROM [AppPerformance].[dbo].[AutosaveTranscriptDrafts] WHERE TrackingNumber = @TrackingNumber";
            using (var conn = new SqlConnection(this.ConnectionString))
            {
                // Appending string.Empty turns a null result, from no row or a NULL draft, into
                // "", so callers never get null; SingleOrDefault still throws if two rows share
                // the number.
                return conn.Query<string>(loadScript, new { TrackingNumber = trackingNumber }).SingleOrDefault() + string.Empty;
            }
        }

        public void DeleteDraftTranscription(int trackingNumber)
        {
            const string deleteScript = @"DELETE FROM [AppPerformance].[dbo].[AutosaveTranscriptDrafts] WHERE TrackingNumber = @TrackingNumber";

            using (var conn = new SqlConnection(this.ConnectionString))
            {
                // Deleting a tracking number that has no draft affects no rows and raises no
                // error.
                conn.Execute(deleteScript,
                    new { TrackingNumber = trackingNumber });
            }
        }
    }
}
