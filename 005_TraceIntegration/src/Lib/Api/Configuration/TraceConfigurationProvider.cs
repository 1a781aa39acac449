/*
 * Reads two Common-group settings once, in its constructor, and exposes them with the Server
 * instance they were read through. Later changes to the store are not seen by an existing
 * instance.
 */
#nullable disable
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Lib.Api.Configuration
{
    /// <summary>
    /// Simple service for retrieving application configuration settings.
    /// </summary>
    public class TraceConfigurationProvider : IConfigurationProvider
    {
        private const string EPIC_DECRYPTION_KEY = "EPIC_DECRYPTION_KEY";
        private const string CONVERT_AUTO_INDEX_TIMESTAMP_TO_SERVER_TIMEZONE = "CONVERT_AUTO_INDEX_TIMESTAMP_TO_SERVER_TIMEZONE";

        #region Settings

        public Server Server { get; private set; }

        public string EpicDecryptionKey { get; private set; }
        public bool ConvertAutoIndexTimestampToServerTimezone { get; private set; }

        #endregion

        #region Setup

        /// <summary>
        /// Bootstrap a new instance with the appliction configuration
        /// properties provided.
        /// </summary>
        public TraceConfigurationProvider()
        {
            // AutoIndexEventRepository takes its AldavoDb value for every save.
            Server = new Server();
            var appConfig = new ApplicationConfig(Server);

            EpicDecryptionKey = appConfig.GetSettingValue(ApplicationConfigTypes.Common, EPIC_DECRYPTION_KEY, string.Empty);
            // false.ToString() passes "False" as the third argument, and the resulting text goes
            // through Change.ToBool. AutoIndexEventRepository reads this flag to decide whether to
            // convert timestamps.
            ConvertAutoIndexTimestampToServerTimezone = Change.ToBool(appConfig.GetSettingValue(ApplicationConfigTypes.Common,
                CONVERT_AUTO_INDEX_TIMESTAMP_TO_SERVER_TIMEZONE, false.ToString()));
        }

        #endregion
    }
}
