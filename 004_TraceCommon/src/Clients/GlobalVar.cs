/*
 * Holds process-wide static state: X-Trace token name constants, the loaded AppSettings and a
 * service heartbeat monitor, shared by every caller.
 */
using LandaRen.Core.Services;

namespace Trace.Common.Clients
{
    public static class GlobalVar
    {
        public const string WEB_CLIENTID_TOKEN = @"X-Trace-ClientID-Token";
        public const string WEB_PATIENTINDEX_TOKEN = @"X-Trace-PatientIndex-Token";
        public const string WEB_CSNOTES_TOKEN = @"X-Trace-CSNotes-Token";
        public const string WEB_TRACEFILE_TOKEN = @"X-Trace-File-Token";
        public const string WEB_FORWARDFAX_TOKEN = @"X-Trace-ForwardFax-Token";
        public const string WEB_USER_TOKEN = @"X-Trace-User-Token";
        public const string WEB_SEARCH_TOKEN = @"X-Trace-Search-Token";
        public const string WEB_TRANSACTION_TOKEN = @"X-Trace-Transaction-Token";
        public const string WEB_NOTIFICATION_TOKEN = @"X-Trace-Notification-Token";

        /// <summary>
        /// Null until assigned. Code that reads CurrentServer through it, such as
        /// StandardEmailFavorite and AutoIndexEvent, needs an AppSettings stored here first.
        /// </summary>
        public static AppSettings Settings { get; set; }
        public static ServiceMonitor ServiceHeartbeat { get; set; }
    }
}
