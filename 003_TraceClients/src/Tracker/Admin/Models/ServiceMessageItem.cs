/*
 * Holds a service message's text, its enabled flag, its start and end dates, and two flags that
 * set how often it is shown.
 */
using System;

namespace Trace.Clients.Tracker.Admin.Models
{
    public class ServiceMessageItem
    {
        public Guid ServiceMessageID { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool DisplayEachLogin { get; set; }
        public bool DisplayOncePerUser { get; set; }
        public string Message { get; set; }
    }
}
