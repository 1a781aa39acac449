namespace Trace.Clients.Tracker
{
    /// <summary>
    /// Which Trace API endpoints the Tracker uses, read from the TRACE_API_ENDPOINTS setting.
    /// </summary>
    public class TraceApiEndpointsEnabled
    {
        public bool Image { get; set; }
        public bool ImageRotation { get; set; }
        public bool FileGetOperations { get; set; }
        public bool PatientHandling { get; set; }
    }
}
