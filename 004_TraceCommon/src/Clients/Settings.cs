/*
 * Holds proxy connection settings and the service's application settings. AppSettings loads itself
 * on construction: it binds an ApplicationConfig to a new Server and reads each value with a
 * fallback default. Flags are converted with Change.ToBool.
 */
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Common.Clients
{
    public class ApiProxySettings
    {
        public string ProxyServer { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }
        public bool BypassProxy { get; set; }
    }

    public class AppSettings
    {
        private const string UPLOAD_FOLDER = "UPLOAD_FOLDER";
        private const string UPLOAD_FOLDER_DEFAULT = @"d:\traceclientservices\uploads";
        private const string FAILOVER_FOLDER = "FAILOVER_FOLDER";
        private const string FAILOVER_FOLDER_DEFAULT = @"d:\traceclientservices\failover";
        private const string IS_SERVICE_ACTIVE = "IS_SERVICE_ACTIVE";

        private const string GLOBAL_AD_DOMAIN = "GLOBAL_AD_DOMAIN";
        private const string GLOBAL_AD_LOGIN_ENABLED = "GLOBAL_AD_LOGIN_ENABLED";

        private const string PROCESS_IN_PARALLEL = "PROCESS_IN_PARALLEL";

        private const string CONVERT_AUTO_INDEX_TIMESTAMP_TO_SERVER_TIMEZONE = "CONVERT_AUTO_INDEX_TIMESTAMP_TO_SERVER_TIMEZONE";

        private const string EPIC_DECRYPTION_KEY = "EPIC_DECRYPTION_KEY";

        public AppSettings()
        {
            LoadSettings();
        }

        /// <summary>
        /// Each read names its category. Folders, IS_SERVICE_ACTIVE and PROCESS_IN_PARALLEL come
        /// from WebConfigKeys. The Active Directory, timestamp-conversion and decryption-key values
        /// come from AllClients.
        /// </summary>
        private void LoadSettings()
        {
            // CurrentServer is assigned first because ApplicationConfig is built on it. Other code
            // reuses it through GlobalVar.Settings, for example AutoIndexEvent for its default
            // connection string.
            CurrentServer = new Server();
            var cfg = new ApplicationConfig(CurrentServer);

            UploadFolder = cfg.GetSettingValue(ApplicationConfigTypes.WebConfigKeys, UPLOAD_FOLDER, UPLOAD_FOLDER_DEFAULT);
            FailoverFolder = cfg.GetSettingValue(ApplicationConfigTypes.WebConfigKeys, FAILOVER_FOLDER, FAILOVER_FOLDER_DEFAULT);
            // A missing key converts the default text "true", so the service counts as active
            // unless configured otherwise.
            IsServiceActive = Change.ToBool(cfg.GetSettingValue(ApplicationConfigTypes.WebConfigKeys, IS_SERVICE_ACTIVE, "true"), true);
            GlobalActiveDirectoryDomain = cfg.GetSettingValue(ApplicationConfigTypes.AllClients, GLOBAL_AD_DOMAIN, string.Empty);
            GlobalIsActiveDirectoryLoginEnabled = Change.ToBool(cfg.GetSettingValue(ApplicationConfigTypes.AllClients, GLOBAL_AD_LOGIN_ENABLED, false.ToString()));
            // Falls back to bool.TrueString, so this is true when the key is absent.
            ProcessInParallel = Change.ToBool(cfg.GetSettingValue(ApplicationConfigTypes.WebConfigKeys, PROCESS_IN_PARALLEL, bool.TrueString));
            // Defaults to false. When true, CreateAutoIndexEventRecords adds the server's current
            // UTC offset to each event's UTC timestamp before saving it.
            ConvertAutoIndexTimestampToServerTimezone = Change.ToBool(cfg.GetSettingValue(ApplicationConfigTypes.AllClients, CONVERT_AUTO_INDEX_TIMESTAMP_TO_SERVER_TIMEZONE, bool.FalseString));

            // Falls back to an empty string when the key is absent.
            EpicDecryptionKey = cfg.GetSettingValue(ApplicationConfigTypes.AllClients, EPIC_DECRYPTION_KEY, string.Empty);

            // Remove unnecessary web.config ke/vs
            cfg.DeleteSetting(ApplicationConfigTypes.WebConfigKeys, "EMAIL_SERVER");
        }

        public Server CurrentServer { get; set; }
        public string UploadFolder { get; set; }
        public string FailoverFolder { get; set; }
        public bool IsServiceActive { get; set; }
        public string EmailServer { get; set; }
        public string GlobalActiveDirectoryDomain { get; set; }
        public bool GlobalIsActiveDirectoryLoginEnabled { get; set; }
        public bool ProcessInParallel { get; set; }
        public bool ConvertAutoIndexTimestampToServerTimezone { get; set; }

        public string EpicDecryptionKey { get; set; }
    }
}
