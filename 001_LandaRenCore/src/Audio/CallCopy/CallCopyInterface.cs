/*
 * Sends single GET requests to a Call Copy collector's webAPI.aspx endpoint, using the server,
 * device type and device id held in a CallCopyConfiguration. That configuration is normally filled
 * in by CallCopyInfo. One request reads the recording status. The other two start and stop a
 * recording blackout. Each request creates and disposes its own HttpClient, and each builds a
 * five-digit request id from the current tick count.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using LandaRen.Core.Utilities;

namespace LandaRen.Core.Audio.CallCopy
{
    public static class CallCopyInterface
    {
        /// <summary>
        ///     Instance method to return the call copy status
        /// </summary>
        public static async Task<string> GetDeviceStatus(CallCopyConfiguration collectorConfig, string collectorProtocol)
        {
            // Stays unavailable when the reply contains neither the Y nor the N status marker, for
            // example when the device is unknown.
            var currentStatus = "unavailable";
            // Same request id scheme as CallCopyInfo: five digits taken from the end of the tick
            // count, excluding the last digit.
            var t = DateTime.Now.Ticks.ToString();
            t = t.Substring(t.Length - 6, 5);
            using var httpClient = new HttpClient();
            var responseBody = await (await httpClient.GetAsync(collectorProtocol + "://" + collectorConfig.ServerPort + "/webAPI.aspx?type=DEVICERECORDINGSTATUS&requestid=" + t + "&" + collectorConfig.DeviceType + "=" + collectorConfig.DeviceId).ConfigureAwait(true)).Content.ReadAsStringAsync();
            // This is an exact substring match, so any whitespace or attributes inside the tag
            // would fall through to unavailable.
            if (responseBody.Contains("<DEVICEISRECORDINGSTATUS>Y</DEVICEISRECORDINGSTATUS>"))
            {
                currentStatus = "recording";
            }
            else if (responseBody.Contains("<DEVICEISRECORDINGSTATUS>N</DEVICEISRECORDINGSTATUS>"))
            {
                currentStatus = "stopped";
            }
            return currentStatus;
        }

        /// <summary>
        ///     Instance method to return the HttpResponseMessage of GetDeviceStatus. Used for CheckConnectivity.
        /// </summary>
        public static async Task<HttpResponseMessage> GetDeviceStatusResponseMessage(CallCopyConfiguration collectorConfig, string protocol)
        {
            var t = DateTime.Now.Ticks.ToString();
            t = t.Substring(t.Length - 6, 5);
            using (var httpClient = new HttpClient())
            {
                // Hands back the raw response without reading its body, so the caller can check
                // the status code or the exception.
                return await httpClient.GetAsync(protocol + "://" + collectorConfig.ServerPort + "/webAPI.aspx?type=DEVICERECORDINGSTATUS&requestid=" + t + "&" + collectorConfig.DeviceType + "=" + collectorConfig.DeviceId).ConfigureAwait(true);
            }
        }
        
        /// <summary>
        ///     This method ends the blackout on the recording of the device
        /// </summary>
        public static async Task<HttpResponseMessage> BlackoutStop(CallCopyConfiguration collectorConfig, string protocol)
        {
            var t = DateTime.Now.Ticks.ToString();
            t = t.Substring(t.Length - 6, 5);

            using var httpClient = new HttpClient();
            // Same query shape as the status request, with the type set to BLACKOUTSTOP.
            var s = protocol + "://" + collectorConfig.ServerPort + "/webAPI.aspx?type=BLACKOUTSTOP&requestid=" + t + "&" + collectorConfig.DeviceType + "=" + collectorConfig.DeviceId;
            return await httpClient.GetAsync(s).ConfigureAwait(true);
        }

        /// <summary>
        ///     This method puts a blackout on the recording of the device
        /// </summary>
        public static async Task<HttpResponseMessage> BlackoutStart(CallCopyConfiguration collectorConfig, string protocol)
        {
            var t = DateTime.Now.Ticks.ToString();
            t =t.Substring(t.Length - 6, 5);
            // Same query shape as the status request, with the type set to BLACKOUTSTART.
            var s = protocol + "://" + collectorConfig.ServerPort + "/webAPI.aspx?type=BLACKOUTSTART&requestid=" + t + "&" + collectorConfig.DeviceType + "=" + collectorConfig.DeviceId;
            using var httpClient = new HttpClient();
            return await httpClient.GetAsync(s).ConfigureAwait(true);
        }
    }
}
