/*
 * Runs the stored procedures behind reports and report schedules, one static method per procedure.
 * Each call opens its own SqlConnection on the sanitized connection string, lets Dapper open it
 * for one command, and disposes it before returning. No connection or transaction spans two calls.
 * Lists are made with ToList before disposal, single-row lookups return null when nothing matches,
 * and saves return the integer the procedure selects. Exceptions go up to Report and
 * ReportSchedule, which log them and return fallbacks.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Common.Reporting.DataAccess
{
    public static class ReportDataAccess
    {
        public static List<ReportSchedule> GetAllReportSchedules(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Procedure names carry their database and schema, so they resolve the same
                // whatever default database the connection string names.
                return conn.Query<ReportSchedule>("WeldeRio.dbo.ReportSchedules_GetAllSchedules", commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public static List<ReportSchedule> GetAllReportSchedulesByReportId(int reportId, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Dapper turns each anonymous-object property into a parameter of the same name.
                // ReportID must match the procedure's parameter name, and renaming the property
                // breaks the call.
                return conn.Query<ReportSchedule>("WeldeRio.dbo.ReportSchedules_GetAllSchedulesByReportId", new { ReportID = reportId }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public static List<ReportSchedule> GetActiveReportSchedules(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Which schedules count as active is decided inside the procedure. Whether each
                // one is due is decided later by ReportSchedule.IsTimeToRunReport.
                return conn.Query<ReportSchedule>("WeldeRio.dbo.ReportSchedules_GetActiveSchedules", commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public static ReportSchedule GetReportScheduleById(int scheduleId, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Gives null when no schedule has that ID, and only the first row if several come
                // back.
                return conn.Query<ReportSchedule>("WeldeRio.dbo.ReportSchedules_GetScheduleById", new { ReportScheduleID = scheduleId }, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        public static int SaveReportSchedule(ReportSchedule reportSchedule, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // ExecuteScalar returns the first column of the first selected row, converted to
                // int. Each anonymous member keeps its property name as the parameter name.
                // DateCreated is not among the members.
                return conn.ExecuteScalar<int>("WeldeRio.dbo.ReportSchedules_Save",
                        new
                        {
                            reportSchedule.ReportScheduleId,
                            reportSchedule.DateLastExecuted,
                            reportSchedule.TrackerCustomReportId,
                            reportSchedule.CreatedBy,
                            reportSchedule.DayToRun,
                            reportSchedule.DistributionList,
                            reportSchedule.HourToRun,
                            reportSchedule.IsEnabled,
                            reportSchedule.RunOnceDate,
                            reportSchedule.ScheduleName,
                            reportSchedule.ScheduleType
                        }, commandType: CommandType.StoredProcedure);
            }
        }

        public static void DeleteReportSchedule(int scheduleId, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                conn.Execute("WeldeRio.dbo.ReportSchedules_Delete", new { ReportScheduleID = scheduleId }, commandType: CommandType.StoredProcedure);
            }
        }

        public static List<Report> GetAllReports(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                return conn.Query<Report>("WeldeRio.dbo.Reports_GetAllReports", commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public static List<Report> GetReportsForUser(string userId, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Selects by UserId. The procedure decides which reports a user gets.
                return conn.Query<Report>("WeldeRio.dbo.Reports_GetReportsForUser", new { UserId = userId}, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public static Report GetReportById(int reportId, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                return conn.Query<Report>("WeldeRio.dbo.Reports_GetReportById", new { ReportID = reportId }, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        public static int SaveReport(Report reportToSave, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Sends TrackerCustomReportId with the content fields and returns the procedure's
                // first selected column as an int.
                return conn.ExecuteScalar<int>("WeldeRio.dbo.Reports_Save",
                        new
                        {
                            reportToSave.TrackerCustomReportId,
                            reportToSave.Description,
                            reportToSave.Query,
                            reportToSave.QueryObject,
                            reportToSave.ReportType,
                            reportToSave.UserId
                        }, commandType: CommandType.StoredProcedure);
            }
        }

        public static void DeleteReport(int reportId, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // The ID goes in as TrackerCustomReportId here but as ReportID in GetReportById.
                // Each name matches its own procedure's parameter.
                conn.Execute("WeldeRio.dbo.Reports_Delete", new { TrackerCustomReportId = reportId }, commandType: CommandType.StoredProcedure);
            }
        }
    }
}
