/*
 * Loads and saves the program's settings as JSON at a fixed path under the machine-wide
 * application data folder, with one static mutex so loads and saves in this process don't overlap.
 * Loading applies defaults after deserializing. Both operations log failures instead of throwing,
 * and a failed load returns null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Trace.Common.Clients;
using Newtonsoft.Json;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace LandaRen.Client.PixCert
{
    public class AppSettings
    {
        /// <summary>
        /// Unnamed, so it serializes access only within this process; it is created by whichever
        /// method runs first.
        /// </summary>
        static Mutex accessController = null;

        public ApiProxySettings ProxySettings { get; set; }
        public int MinimumTrackingNumberCount { get; set; }
        public string DefaultBaseUri { get; set; }
        public string ProductionBaseUri { get; set; }
        public string OutputDirectory { get; set; }

        public string ClientSecurityID { get { return "YOUR-CLIENT-SECURITY-ID"; } }
        public int ClientApiVersion { get; set; }

        public static string SettingsFilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "pixcert", "pixcert.json"); }
        }

        public static AppSettings LoadFromFile()
        {
            if (accessController == null)
            {
                accessController = new Mutex();
            }
            accessController.WaitOne();
            AppSettings result;
            try
            {
                string json = File.ReadAllText(SettingsFilePath);
                result = JsonConvert.DeserializeObject<AppSettings>(json);
                // A file holding only null deserializes to null, so this throws and the catch
                // returns null.
                result.SetDefaults();
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Unknown, "AppSettings.LoadFromFile", "SettingsFilePath: " + SettingsFilePath, e, TraceEventType.Error);
                result = null;
            }
            finally
            {
                // Released in finally so a failed read or parse doesn't leave later calls blocked.
                accessController.ReleaseMutex();
            }
            return result;
        }

        public static void WriteToFile(AppSettings appSettings)
        {
            if (accessController == null)
            {
                accessController = new Mutex();
            }
            accessController.WaitOne();
            try
            {
                string filePath = SettingsFilePath;
                // Throws, and the error is only logged, if the pixcert folder doesn't exist.
                File.WriteAllText(filePath, JsonConvert.SerializeObject(appSettings, Formatting.Indented));
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Unknown, "AppSettings.WriteToFile", "SettingsFilePath: " + SettingsFilePath, e, TraceEventType.Error);
            }
            finally
            {
                accessController.ReleaseMutex();
            }
        }

        private void SetDefaults()
        {
            // Only zero is replaced, so a missing value becomes 20; negative values are kept.
            if (MinimumTrackingNumberCount == 0) MinimumTrackingNumberCount = 20;
            // Any version from the file, e.g. 2, becomes 1.
            if (ClientApiVersion != 1) ClientApiVersion = 1;
        }
    }
}
