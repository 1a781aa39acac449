/*
 * One notification preference: an event type and an action, each paired with a display form.
 */
using System;

namespace Trace.Clients.Tracker.Admin.Models
{
    public class UserNotificationItem
    {
        public string EventType { get; set; }
        public string Action { get; set; }
        public string DisplayType { get; set; }
        public string DisplayAction { get; set; }
    }
}
