/*
 * Models a report schedule and decides from the local clock whether it is due now.
 * IsTimeToRunReport first refuses a schedule already run today, then picks one due-time check by
 * ScheduleType. Unknown types are never due. The static methods wrap ReportDataAccess and log any
 * exception under ApplicationEnum.Tracker. They then return an empty list, null or 0; the delete
 * only logs.
 */
using System;
using System.Collections.Generic;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using Trace.Common.Reporting.DataAccess;

namespace Trace.Common.Reporting
{
    public class ReportSchedule
    {
        public int ReportScheduleId { get; set; }
        public int TrackerCustomReportId { get; set; }
        public ReportScheduleTypes ScheduleType { get; set; }
        public string ScheduleName { get; set; }
        public string CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateLastExecuted { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime? RunOnceDate { get; set; }
        /// <summary>
        /// DayOfWeek schedules read DayToRun as Sunday 0 through Saturday 6. DayOfMonth schedules
        /// read it as a day of the month. The other types ignore it.
        /// </summary>
        public int DayToRun { get; set; }
        /// <summary>
        /// HourToRun is compared with the local hour, 0 to 23. A value of 0 makes a schedule due
        /// from midnight, and a value above 23 is never reached.
        /// </summary>
        public int HourToRun { get; set; }
        public string DistributionList { get; set; }

        public bool IsTimeToRunReport()
        {
            // already ran today?
            if (this.DateLastExecuted.HasValue)
            {
                // Allows at most one run per calendar day once DateLastExecuted holds the last
                // run's time. A schedule last run yesterday at 23:00 is eligible again today.
                if (this.DateLastExecuted.Value.IsSameDayAs(DateTime.Now))
                {
                    return false;
                }
            }

            switch (this.ScheduleType)
            {
                case ReportScheduleTypes.Daily:
                    return IsTimeForDailyReport();
                case ReportScheduleTypes.DailyWeekdayOnly:
                    return IsTimeForDailyWeekdayOnlyReport();
                case ReportScheduleTypes.DayOfMonth:
                    return IsTimeForDayOfMonthReport();
                case ReportScheduleTypes.DayOfWeek:
                    return IsTimeForDayOfWeekReport();
                case ReportScheduleTypes.RunOnce:
                    return IsTimeForRunOnceReport();
            }

            // Any ScheduleType outside the five cases handled above is not due.
            return false;
        }

        private bool IsTimeForRunOnceReport()
        {
            if (this.RunOnceDate.HasValue)
            {
                // Due from the stored moment on, with no hour check. A RunOnceDate at 9:30 is due
                // at 9:30 and at any later check.
                return DateTime.Now >= this.RunOnceDate.Value;
            }

            return false;
        }

        private bool IsTimeForDailyReport()
        {
            // With HourToRun 14, a check at 13:59 is not due and one at 14:05 is.
            return DateTime.Now.Hour >= this.HourToRun;
        }

        private bool IsTimeForDailyWeekdayOnlyReport()
        {
            var todayDayOfWeek = DateTime.Now.DayOfWeek;
            // Saturdays and Sundays are never due, whatever the hour.
            if (todayDayOfWeek == DayOfWeek.Sunday || todayDayOfWeek == DayOfWeek.Saturday)
            {
                return false;
            }

            return DateTime.Now.Hour >= this.HourToRun;
        }

        private bool IsTimeForDayOfWeekReport()
        {
            // The cast gives Sunday 0 through Saturday 6, so DayToRun 1 means Monday and 7 matches
            // no day.
            if (this.DayToRun != (int)DateTime.Now.DayOfWeek)
            {
                return false;
            }

            return DateTime.Now.Hour >= this.HourToRun;
        }

        private bool IsTimeForDayOfMonthReport()
        {
            var now = DateTime.Now;
            var daysInMonth = DateTime.DaysInMonth(now.Year, now.Month);

            // A DayToRun beyond the month's length counts as due on the month's last day.
            // For example, DayToRun 31 in a 30-day month is due on day 30.
            var dayToRun = Math.Min(this.DayToRun, daysInMonth);
            // Day and hour must both match. With DayToRun 15 and HourToRun 8, 07:00 on the 15th is
            // not due but 09:00 is.
            if ((dayToRun == now.Day) && (now.Hour >= this.HourToRun))
            {
                return true;
            }

            return false;
        }

        public static List<ReportSchedule> GetAllReportSchedules(string connectionString)
        {
            try
            {
                return ReportDataAccess.GetAllReportSchedules(connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Tracker, "ReportSchedule.GetAllReportSchedules", "Error getting all report schedules", ex, System.Diagnostics.TraceEventType.Error);
                // On failure an empty list comes back, the same as having no schedules.
                return new List<ReportSchedule>();
            }
        }

        public static List<ReportSchedule> GetAllReportSchedulesByReportId(string connectionString, int reportId)
        {
            try
            {
                return ReportDataAccess.GetAllReportSchedulesByReportId(reportId, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Tracker, "ReportSchedule.GetAllReportSchedulesByReportId", string.Format("Error getting all report schedules; ReportID {0}", reportId), ex, System.Diagnostics.TraceEventType.Error);
                return new List<ReportSchedule>();
            }
        }

        public static List<ReportSchedule> GetActiveReportSchedules(string connectionString)
        {
            try
            {
                return ReportDataAccess.GetActiveReportSchedules(connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Tracker, "ReportSchedule.GetActiveReportSchedules", "Error getting all active report schedules", ex, System.Diagnostics.TraceEventType.Error);
                return new List<ReportSchedule>();
            }
        }

        public static ReportSchedule GetReportScheduleById(int scheduleId, string connectionString)
        {
            try
            {
                return ReportDataAccess.GetReportScheduleById(scheduleId, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Tracker, "ReportSchedule.GetReportScheduleById", string.Format("Error getting schedule; ReportScheduleId {0}", scheduleId), ex, System.Diagnostics.TraceEventType.Error);
                // Null covers both an unknown ID and a failed lookup.
                return null;
            }
        }

        public static int SaveReportSchedule(ReportSchedule reportSchedule, string connectionString)
        {
            try
            {
                return ReportDataAccess.SaveReportSchedule(reportSchedule, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Tracker, "ReportSchedule.SaveReportSchedule", string.Format("Error saving schedule; ReportScheduleId {0}", reportSchedule.ReportScheduleId), ex, System.Diagnostics.TraceEventType.Error);
                // 0 is the failure value, and the log names the schedule's ReportScheduleId.
                return 0;
            }
        }

        public static void DeleteReportSchedule(int scheduleId, string connectionString)
        {
            try
            {
                ReportDataAccess.DeleteReportSchedule(scheduleId, connectionString);
            }
            catch (Exception ex)
            {
                // The failure is only logged, and the caller is not told.
                Log.LogException(ApplicationEnum.Tracker, "ReportSchedule.DeleteReportSchedule", string.Format("Error deleting schedule; ReportScheduleId {0}", scheduleId), ex, System.Diagnostics.TraceEventType.Error);
            }
        }
    }
}
