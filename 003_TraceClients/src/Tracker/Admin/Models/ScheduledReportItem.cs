/*
 * Describes a scheduled run of a tracker custom report, either once at DateToRunOneTime or weekly
 * on the flagged days at RepeatHourToRun, with the results sent to the users named in
 * UsersToEmailCsv.
 */
using System;

namespace Trace.Clients.Tracker.Admin.Models
{
    public class ScheduledReportItem
    {
        public int ScheduledReportID { get; set; }
        public int TrackerCustomReportID { get; set; }
        public string UserID_Created { get; set; }
        public DateTime DateTaskCreated { get; set; }
        /// <summary>
        /// Nullable, unlike DateTaskCreated, so a task can carry no execution date.
        /// </summary>
        public DateTime? DateTaskLastExecuted { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsRepeating { get; set; }
        public DateTime DateToRunOneTime { get; set; }
        public string ScheduledTaskName { get; set; }
        public bool IsRepeatMonday { get; set; }
        public bool IsRepeatTuesday { get; set; }
        public bool IsRepeatWednesday { get; set; }
        public bool IsRepeatThursday { get; set; }
        public bool IsRepeatFriday { get; set; }
        public bool IsRepeatSaturday { get; set; }
        public bool IsRepeatSunday { get; set; }
        public short RepeatHourToRun { get; set; }
        public string UsersToEmailCsv { get; set; }

        /// <summary>
        /// Text forms kept beside DateToRunOneTime; nothing in this type keeps them in step with
        /// it.
        /// </summary>
        public string DateToRunOneTimeFormatted { get; set; }
        public string HourToRunOneTimeFormatted { get; set; }
    }
}
