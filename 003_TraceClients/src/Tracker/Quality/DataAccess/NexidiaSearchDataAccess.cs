/*
 * Runs stored procedures and one inline INSERT against SQL Server through Dapper to search audio
 * records and to store and read saved report results. Each method opens its own connection from
 * the connection string given to the constructor and disposes it when the method returns, so the
 * string is the only state shared between calls. GetNexidiaSearchResults produces the result
 * objects that SaveNexidiaSearchResults stores as JSON rows under a report id.
 * GetScheduledReportResults later returns those JSON strings for that id.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using Trace.Clients.Tracker.Quality.Models;

namespace Trace.Clients.Tracker.Quality.DataAccess
{
    internal class NexidiaSearchDataAccess
    {
        private string ConnectionString { get; set; }

        public NexidiaSearchDataAccess(string connection)
        {
            ConnectionString = connection;
        }

        public List<NexidiaSearchResult> GetNexidiaSearchResults(NexidiaSearchRequest searchRequest, string rhaId)
        {
            using var conn = new SqlConnection(ConnectionString);

            // Blank or whitespace-only ids become null, so the procedure receives SQL NULL rather
            // than an empty string.
            var userId = string.IsNullOrWhiteSpace(searchRequest.UserId) ? null : searchRequest.UserId;
            var teamId = string.IsNullOrWhiteSpace(searchRequest.TeamId) ? null : searchRequest.TeamId;

            // Both dates drop their time of day; EndDate then moves to 23:59:59 of its own day, so
            // a request ending at 08:30 still covers the whole end day. At most 5000 rows are
            // asked for.
            return conn.Query<NexidiaSearchResult>(
                "NexidiaAudio_Search",
                new
                {
                    StartDate = new DateTime(searchRequest.StartDate.Year, searchRequest.StartDate.Month, searchRequest.StartDate.Day),
                    EndDate = new DateTime(searchRequest.EndDate.Year, searchRequest.EndDate.Month, searchRequest.EndDate.Day).AddDays(1).AddSeconds(-1),
                    RhaId = rhaId,
                    UserId = userId,
                    TeamId = teamId,
                    MaxResults = 5000
                },
                commandType: System.Data.CommandType.StoredProcedure).ToList();
        }

        public void SaveNexidiaSearchResults(string userId, List<NexidiaSearchResult> results, int reportScheduleId)
        {
            using var conn = new SqlConnection(ConnectionString);

            // Single throws unless the procedure returns exactly one row, so a missing report id
            // stops the save before anything is deleted.
            var audioAnalyticsReportId = conn.Query<int>(
                "AudioAnalyticsReport_Set",
                new
                {
                    UserId = userId,
                    ReportScheduleId = reportScheduleId
                },
                commandType: System.Data.CommandType.StoredProcedure).Single();

            // Clearing the report's existing rows first makes a repeated save replace the stored
            // results rather than add to them.
            conn.Execute("AudioAnalyticsReportTransactions_Delete", new { AudioAnalyticsReportId = audioAnalyticsReportId }, commandType: System.Data.CommandType.StoredProcedure);

            // Builds a single-row parameterised INSERT; the trailing comma from the values group
            // is removed before the closing semicolon.
            var sb = new StringBuilder();
            sb.Append($"INSERT INTO AudioAnalyticsReportTransactions VALUES");
            sb.Append("(@AudioAnalyticsReportId, @TrackingNumber, @Result),");

            sb.Remove(sb.Length - 1, 1);
            sb.Append(";");

            // Given a sequence, Dapper runs the INSERT once per element, so an empty list leaves
            // the report with no rows after the delete. Each result is stored whole as JSON
            // alongside its tracking number.
            conn.Execute(sb.ToString(), results.Select(e => new
            {
                AudioAnalyticsReportId = audioAnalyticsReportId,
                e.TrackingNumber,
                Result = JsonConvert.SerializeObject(e)
            }));
        }

        public List<ScheduledAudioSearchItem> GetScheduledReportsForUser(string userId)
        {
            using var conn = new SqlConnection(ConnectionString);

            // The userId argument is sent as the procedure's UserName parameter.
            return conn.Query<ScheduledAudioSearchItem>(
                "AudioAnalyticsReport_GetUser",
                new
                {
                    UserName = userId
                },
                commandType: System.Data.CommandType.StoredProcedure).ToList();
        }

        public List<string> GetScheduledReportResults(int audioAnalyticsReportId)
        {
            using var conn = new SqlConnection(ConnectionString);

            // The JSON strings are returned unparsed, so callers must deserialize them.
            return conn.Query<string>(
                "AudioAnalyticsReportTransactions_GetResults",
                new
                {
                    AudioAnalyticsReportId = audioAnalyticsReportId
                },
                commandType: System.Data.CommandType.StoredProcedure).ToList();
        }
    }
}
