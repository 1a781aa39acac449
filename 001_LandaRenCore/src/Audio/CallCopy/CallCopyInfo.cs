/*
 * Finds which Call Copy collector is currently recording a given user's phone. It reads the
 * collector list through CallCopyCollectorInfo, queries each collector's own SQL database for that
 * user's phone ids, and asks the collector's web API about each id. The API reply is XML whose
 * matching element supplies the device id and type. All of this is gathered into a
 * CallCopyConfiguration, and the same configuration object is updated as the collectors are
 * walked. Failures at one collector are logged, and the search moves on to the next collector.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using LandaRen.Core.CallCopy.DataAccess;
using LandaRen.Core.Servers;
using LandaRen.Core.Servers.DataAccess;
using LandaRen.Core.Utilities;

namespace LandaRen.Core.Audio.CallCopy
{
    public class CallCopyInfo
    {
        /// <summary>
        /// Device type is the XML element name the collector API answered with, either DEVICEID or
        /// DEVICEALIAS.
        /// </summary>
        private class Device
        {
            internal string DeviceId { get; set; }
            internal string DeviceType { get; set; }
        }

        #region Constructor

        public CallCopyInfo(string aldavoConnectionString) => AldavoConnectionString = aldavoConnectionString;
        
        #endregion Constructor

        #region Properties

        private string AldavoConnectionString { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Always returns a configuration. When no collector reports an active device, IsActive is
        /// false and Message holds the explanation.
        /// </summary>
        public CallCopyConfiguration GetActiveCallCopyConfigurationByUserId(string userId)
        {
            var callCopyCollectors = GetCollectorsFromAldavo(AldavoConnectionString);
            var configuration = new CallCopyConfiguration
            {
                IsActive = false
            };

            foreach (var collector in callCopyCollectors)
            {
                // Collectors without a NonNatdIp are logged as errors and skipped, with no
                // database or API call made for them.
                if (string.IsNullOrEmpty(collector.NonNatdIp))
                {
                    Log.LogDetail(ApplicationEnum.CoreLibrary, "CallCopyInfo.GetActiveCallCopyConfigurationByUserId", $"Collector {collector.CollectorID} did not have a NonNatIp. Enter a local IP address for collector {collector.CollectorID} in CallCopyCollectors table.", null, TraceEventType.Error);
                    continue;
                }

                var s = CallCopyCollectorInfo.BuildConnectionString(collector);
                try
                {
                    Log.LogDetail(ApplicationEnum.CoreLibrary, "CallCopyInfo.GetActiveCallCopyConfigurationByUserId", $"Attempting to connect to SQL server for collector {collector.CollectorID}: {s}.", null, TraceEventType.Verbose);

                    var phoneIdList = GetPhoneIdListByUserId(userId, s);
                    foreach (var phoneId in phoneIdList)
                    {
                        Log.LogDetail(ApplicationEnum.CoreLibrary, "CallCopyInfo.GetActiveCallCopyConfigurationByUserId", $"Looking at api {collector.ApiServerPortString} for phone id {phoneId}.", null, TraceEventType.Verbose);
                        var activeDevice = GetActiveDeviceFromCollectorApi(phoneId, collector.ApiServerPortString);

                        // The sentinel string from GetActiveDeviceFromCollectorApi means neither
                        // lookup found the phone id, so the next id is tried.
                        if (activeDevice.DeviceId == "device not found")
                            continue;

                        configuration.UserId = userId;
                        configuration.DeviceId = activeDevice.DeviceId;
                        configuration.ServerPort = collector.ApiServerPortString;
                        configuration.CollectorId = collector.CollectorID.ToString();
                        configuration.DeviceType = activeDevice.DeviceType;
                        configuration.IsActive = true;
                        // This break leaves only the phone id loop. The remaining collectors are
                        // still queried, and a later match overwrites these fields.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // A SQL timeout, HTTP failure or unparseable reply at one collector lands
                    // here, and the loop continues with the next collector.
                    Log.LogException(ApplicationEnum.CoreLibrary, "CallCopyInfo.GetActiveCallCopyConfigurationByUserId", "Error processing, see exception", ex, TraceEventType.Error);
                }
            }

            if (configuration.IsActive)
                return configuration;

            configuration.Message = "Could not find a collector with your device Id active. Start a call and try again, or contact your Call Copy administrator.";
            Log.LogDetail(ApplicationEnum.CoreLibrary, "CallCopyInfo.GetActiveCallCopyConfigurationByUserId", "No errors were encountered, but could not find a collector with your device Id active.", null, TraceEventType.Information);
            return configuration;
        }

        /// <summary>
        /// Tries DEVICEID first and then DEVICEALIAS. The query is lazy and returns on its first
        /// hit, so the alias request is only sent when the id check finds nothing.
        /// </summary>
        private static Device GetActiveDeviceFromCollectorApi(string deviceId, string callCopyServerPort)
        {
            var callCopyDeviceTypes = new List<string>
            {
                "DEVICEID",
                "DEVICEALIAS"
            };
            foreach (var element in from deviceType in callCopyDeviceTypes
                                    select CheckApiForDevice(deviceId, callCopyServerPort, deviceType) into element
                                    where element != null && !element.IsEmpty
                                    select element)
            {
                Log.LogDetail(ApplicationEnum.CoreLibrary, "CallCopyInfo.GetActiveDeviceFromCollectorApi", $"Device found in {element.Name} check. Returning Device with id '{deviceId}' and type '{element.Name}.'", null, TraceEventType.Information);
                return new Device
                {
                    DeviceId = element.Value,
                    DeviceType = element.Name.ToString()
                };
            }
            Log.LogDetail(ApplicationEnum.CoreLibrary, "CallCopyInfo.GetActiveDeviceFromCollectorApi", "Device was not found in device type checks. Returning Device with id 'device not found' and type 'empty'.", null, TraceEventType.Information);
            // Callers compare against this exact DeviceId text, so both strings must be kept in
            // step.
            return new Device { DeviceId = "device not found", DeviceType = "empty" };
        }

        /// <summary>
        /// Returns the first element named after deviceType anywhere in the XML reply, or null when
        /// there is none. A reply that is not XML throws from XDocument.Parse.
        /// </summary>
        private static XElement CheckApiForDevice(string deviceId, string callCopyServerPort, string deviceType)
        {
            using var httpClient = new HttpClient();
            var randomRequestId = DateTime.Now.Ticks.ToString();
            // Takes five digits ending one before the last digit of the tick count. For example,
            // ticks ending in 1234567 give the request id 23456.
            randomRequestId = randomRequestId.Substring(randomRequestId.Length - 6, 5);
            var uri = "http://" + callCopyServerPort + "/webAPI.aspx?type=DEVICERECORDINGSTATUS&requestid=" + randomRequestId + "&" + deviceType + "=" + WebUtility.UrlEncode(deviceId);
            Log.LogDetail(ApplicationEnum.CoreLibrary, "CallCopyInfo.CheckApiForDevice", $"Trying {deviceType} check for Device Id: {deviceId}", null, TraceEventType.Verbose);
            // Blocks on .Result, so this call waits synchronously for the HTTP reply.
            var responseMessage = httpClient.GetAsync(uri);
            var responseBody = responseMessage.Result.Content.ReadAsStringAsync();
            Log.LogDetail(ApplicationEnum.CoreLibrary, "CallCopyInfo.CheckApiForDevice", $"Result string: '{responseBody.Result}'", null, TraceEventType.Verbose);
            return XDocument.Parse(responseBody.Result).Descendants(deviceType).Select(c => c).FirstOrDefault();
        }

        /// <summary>
        /// Opens a fresh data access object per collector, because each collector has its own
        /// connection string.
        /// </summary>
        private IEnumerable<string> GetPhoneIdListByUserId(string userId, string callCopyConnectionString)
        {
            var callCopyDataAccess = new CallCopyDataAccess(callCopyConnectionString);
            return callCopyDataAccess.GetDeviceIdListByUserId(userId);
        }

        private IEnumerable<CallCopyCollector> GetCollectorsFromAldavo(string aldavoConnectionString)
        {
            var aldavoInfo = new CallCopyCollectorInfo(aldavoConnectionString);
            return aldavoInfo.GetCollectors();
        }
        
        #endregion Methods
    }
}
