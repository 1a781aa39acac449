/*
 * Writes a processed audio job into the Aldavo database through three stored procedures called
 * with Dapper: one creates the document transaction, one queues the call-copy record, and one
 * grants team permissions. Each method opens its own SqlConnection to the current server's
 * AldavoDb and disposes it on return, so the calls share no connection or database transaction.
 * The rows are linked only by the tracking number, which callers must assign first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Dapper;

namespace Trace.Integration.Audio.DataAccess
{
    public static class AudioDataAccess
    {
        public static void CreateAldavoTransaction(Base.AudioInterfaceJobBase audioJob)
        {
            // Captured once so that ImportDateTime, ShortDate, ShortTime, CreateDate and
            // LastChgDate all describe the same instant. At 2:05:09 PM, ShortTime is "140509"
            // because HH is the 24-hour clock.
            var now = DateTime.Now;
            using (var conn = new SqlConnection(GlobalVar.Settings.CurrentServer.AldavoDb))
            {
                var sp = "[dbo].[Import_CreateDocumentTransaction]";
                // Dapper turns these property names into the stored procedure's parameter names,
                // so they must match the procedure exactly. The job's TransactionType,
                // TransactionSubType, Complete and Status supply their defaults when unset.
                var parms = new
                {
                    TrackingNumber = audioJob.TrackingNumber,
                    TransType = audioJob.TransactionType,
                    TransSubType = audioJob.TransactionSubType,
                    Complete = audioJob.Complete,
                    Status = audioJob.Status,
                    UserID = audioJob.UserId,
                    ServerID = audioJob.ServerId,
                    ImportDateTime = now,
                    ShortDate = now.ToString("yyyyMMdd"),
                    ShortTime = now.ToString("HHmmss"),
                    TWSGApp = audioJob.TWSGApp,
                    TeamID = audioJob.TeamId,
                    CreateDate = now,
                    LastChgDate = now,
                };

                conn.Execute(sp, parms, commandType: CommandType.StoredProcedure);
            }
        }

        public static void CreateAudioRecords(Base.AudioInterfaceJobBase audioJob)
        {
            using (var conn = new SqlConnection(GlobalVar.Settings.CurrentServer.AldavoDb))
            {
                var sp = "[dbo].[CallCopyQueue_Create]";
                // Most text fields are sent blank and the times as zero. RecAttached comes from
                // the job's IsRecording, and TrackingNbr ties this row to the transaction created
                // by CreateAldavoTransaction.
                var parms = new
                {
                    Status = 1,
                    SessionID = audioJob.RecordID,
                    LineID = audioJob.DeviceID,
                    ReceiverID = audioJob.DeviceAlias,
                    AgentID = audioJob.AgentID,
                    Coaching = string.Empty,
                    EvCodes = string.Empty,
                    Remark = string.Empty,
                    FilterCodes = string.Empty,
                    UDFSelPref = string.Empty,
                    Comments = string.Empty,
                    RecAttached = audioJob.IsRecording,
                    CallStart = audioJob.CallStart,
                    CallEnd = audioJob.CallEnd,
                    RecStart = audioJob.RecordingStart,
                    RecEnd = audioJob.RecordingEnd,
                    SpecPath = string.Empty,
                    Callback = string.Empty,
                    RecTime = 0,
                    CallbackTime = 0,
                    UNBY = string.Empty,
                    TrackingNbr = audioJob.TrackingNumber
                };

                conn.Execute(sp, parms, commandType: CommandType.StoredProcedure);
            }
        }
        public static void AssignPermissions(int trackingNumber, string teamId, string twsgApp)
        {
            using (var conn = new SqlConnection(GlobalVar.Settings.CurrentServer.AldavoDb))
            {
                var sp = "[dbo].[AssignPermissions]";
                // Keys the grant by tracking number, team and application code, matching the
                // values Process used for the transaction row.
                var parms = new
                {
                    TrackingNumber = trackingNumber,
                    TeamId = teamId,
                    TWSGApp = twsgApp
                };

                conn.Execute(sp, parms, commandType: CommandType.StoredProcedure);
            }
        }
    }
}
