/*
 * Holds process-wide settings and heartbeat monitor instances, both nullable until some caller
 * assigns them.
 */
#nullable enable
using Trace.Integration.Export.Utilities;
using LandaRen.Core.Services;

namespace Trace.Integration.Export
{
    public static class GlobalVar
    {
        public static AppSettings? Settings { get; set; }

        public static ServiceMonitor? ServiceHeartbeat { get; set; }
    }
}
