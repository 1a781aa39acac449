/*
 * Holds the SQL for the Engage flow: mapping reads against AldavoDb, plus a select and a status
 * update against the Engage Records table. Generic16 acts as the processed marker:
 * GetEngageRecordsToProcess only picks rows where it is blank or null, and CloseEngageRecord fills
 * it, so closed rows drop out of later polls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;

namespace Trace.Integration.Audio.Interfaces.Engage.DataAccess
{
    /// <summary>
    /// The agent mapping lives in the AldavoDb database; the recordings live in the Engage
    /// database reached through its own connection string.
    /// </summary>
    public static class EngageDataAccess
    {
        internal static List<string> GetEngageAgentIdList()
        {
            // Returns every DeviceID in the mapping table, duplicates included; the list feeds the
            // IN filter of GetEngageRecordsToProcess.
            var sql = "SELECT DeviceID FROM CallCopyUserLookup";
            using (var conn = new SqlConnection(GlobalVar.Settings.CurrentServer.AldavoDb))
            {
                return conn.Query<string>(sql, commandType: CommandType.Text).ToList();
            }
        }

        internal static string GetTraceUserFromMapping(string engageAgentId)
        {
            // When several mapping rows share a DeviceID, ORDER BY UserID picks the lowest UserID.
            // No match yields null from FirstOrDefault.
            var sql = "SELECT TOP 1 UserID FROM CallCopyUserLookup WHERE DeviceID = @AgentID ORDER BY UserID";
            using (var conn = new SqlConnection(GlobalVar.Settings.CurrentServer.AldavoDb))
            {
                return conn.Query<string>(sql, new { AgentID = engageAgentId }, commandType: CommandType.Text).FirstOrDefault();
            }
        }

        internal static List<EngageAudioRecord> GetEngageRecordsToProcess(List<string> agentIdList, string engageConnectionString)
        {
            // Returns an empty list without opening a connection when there are no agent ids.
            if(agentIdList.Count == 0)
                return new List<EngageAudioRecord>();

            // MaxRecordsPerPoll is interpolated into TOP to cap each batch, and ORDER BY Time ASC
            // takes the oldest eligible calls first. Eligible rows need a non-blank uid and a
            // positive Dur. Dapper expands IN @AgentIdList into one parameter per item. The
            // selected names must match EngageAudioRecord's properties.
            var sql = $"SELECT TOP {GlobalVar.Settings.MaxRecordsPerPoll} " +
                       "DN AS UserAgent, Dur, Time, EndTime, uid, CallDuration, PORT " +
                       "FROM Records WHERE (DN IN @AgentIdList) AND (Generic16 = '' OR Generic16 IS NULL) " +
                       "AND (uid <> '' AND uid IS NOT NULL) AND (Dur > 0) ORDER BY Time ASC";

            using (var conn = new SqlConnection(engageConnectionString))
            {
                return conn.Query<EngageAudioRecord>(sql, new { AgentIdList = agentIdList }, commandType: CommandType.Text).ToList();
            }
        }

        internal static void CloseEngageRecord(string status, string statusDescription, string recordingId, string engageConnectionString)
        {
            // Sets Generic16 to the status, Generic15 to the description, and Generic14 to the
            // local time as short date-and-time text in the current culture ("g"). The update
            // matches by uid, so every row with that uid changes.
            var sql = "UPDATE Records SET Generic16 = @Status, Generic15 = @StatusDescription, " +
                      "Generic14 = @TimeStamp WHERE uid = @RecordingID";

            using (var conn = new SqlConnection(engageConnectionString))
            {
                conn.Execute(sql, new
                {
                    Status = status,
                    StatusDescription = statusDescription,
                    TimeStamp = DateTime.Now.ToString("g"),
                    RecordingID = recordingId
                }, commandType: CommandType.Text);
            }
        }
    }
}
