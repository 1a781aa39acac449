/*
 * Defines two data holders for Call Copy collectors. The first is an API port and collector id
 * pair, fixed by its constructor. The second is a mutable configuration that CallCopyInfo fills in
 * and CallCopyInterface reads to build its web API requests.
 */
namespace LandaRen.Core.Audio.CallCopy
{
    public class CallCopyApiPort
    {
        #region "Constructor"

        public CallCopyApiPort(string apiPort, string collectorId)
        {
            ApiPort = apiPort;
            CollectorId = collectorId;
        }

        #endregion "Constructor"

        #region "Properties"

        public string ApiPort { get; }
        public string CollectorId { get; }

        #endregion "Properties"
    }

    public class CallCopyConfiguration
    {
        public string ServerPort { get; set; }
        public string UserId { get; set; }
        public string DeviceId { get; set; }
        public string CollectorId { get; set; }
        public string DeviceType { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Set only when IsActive stays false, and holds the text shown to the user.
        /// </summary>
        public string Message { get; set; }
    }
}
