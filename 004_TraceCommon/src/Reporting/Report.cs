/*
 * Exposes report lookup, save and delete as static methods over ReportDataAccess that never let an
 * exception escape. Each failure is logged under ApplicationEnum.Tracker with the method name and
 * a message. The method then returns a fallback: an empty list for lists, null for one report, 0
 * for a save, or nothing for a delete. Because of this, callers cannot tell a failed query from an
 * empty result.
 */
using System;
using System.Collections.Generic;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using Trace.Common.Reporting.DataAccess;

namespace Trace.Common.Reporting
{
    public class Report
    {
        public int TrackerCustomReportId { get; set; }
        public string UserId { get; set; }
        public string Description { get; set; }
        public string Query { get; set; }
        /// <summary>
        /// QueryObject holds raw bytes saved next to the Query text. Nothing here reads or
        /// interprets them.
        /// </summary>
        public byte[] QueryObject { get; set; }
        public ReportTypes ReportType { get; set; }

        public static List<Report> GetAllReports(string connectionString)
        {
            try
            {
                return ReportDataAccess.GetAllReports(connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Tracker, "Report.GetAllReports", "Error getting reports", ex, System.Diagnostics.TraceEventType.Error);
                // A new empty list comes back on failure, so callers can iterate without a null
                // check.
                return new List<Report>();
            }
        }

        public static List<Report> GetAllReportsByUserId(string connectionString, string userId)
        {
            try
            {
                return ReportDataAccess.GetReportsForUser(userId, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Tracker, "Report.GetAllReportsByUserId", "Error getting reports for UserID " + userId, ex, System.Diagnostics.TraceEventType.Error);
                return new List<Report>();
            }
        }

        public static Report GetReportById(int reportId, string connectionString)
        {
            try
            {
                return ReportDataAccess.GetReportById(reportId, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Tracker, "Report.GetReportById", string.Format("Error getting reports ReportID {0}", reportId), ex, System.Diagnostics.TraceEventType.Error);
                // Null means either no such report or a failed lookup.
                return null;
            }
        }

        public static int SaveReport(Report reportToSave, string connectionString)
        {
            try
            {
                return ReportDataAccess.SaveReport(reportToSave, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Tracker, "Report.SaveReport", string.Format("Error saving ReportID {0}", reportToSave.TrackerCustomReportId), ex, System.Diagnostics.TraceEventType.Error);
                // 0 tells the caller the save failed. The log names the report's
                // TrackerCustomReportId.
                return 0;
            }
        }

        public static void DeleteReport(int reportId, string connectionString)
        {
            try
            {
                ReportDataAccess.DeleteReport(reportId, connectionString);
            }
            catch (Exception ex)
            {
                // The failure is only logged, and the caller is not told.
                Log.LogException(ApplicationEnum.Tracker, "Report.DeleteReport", string.Format("Error deleting ReportID {0}", reportId), ex, System.Diagnostics.TraceEventType.Error);
            }
        }
    }
}
