/*
 * A thin front over ApplicationConfigDataAccess for reading, writing and deleting per-application
 * settings. An instance holds only a connection string, given directly or taken from a Server's
 * AldavoDb. Every method creates a fresh data-access object with that string and passes its
 * arguments through unchanged. Behaviour on missing settings, defaults and storage is therefore
 * whatever the data-access layer does.
 */
using System.Collections.Generic;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities.DataAccess;

namespace LandaRen.Core.Utilities
{
    public class ApplicationConfig
    {
        #region Constructors

        /// <summary>
        /// curServer must not be null, because its AldavoDb is read at once. This is the only
        /// constructor that sets CurrentServer.
        /// </summary>
        public ApplicationConfig(Server curServer)
        {
            CurrentServer = curServer;
            ConnectionString = CurrentServer.AldavoDb;
        }
        /// <summary>
        /// Leaves CurrentServer unset. The methods below use only ConnectionString, so they work
        /// the same with either constructor.
        /// </summary>
        public ApplicationConfig(string connectionString)
        {
            ConnectionString = connectionString;
        }

        #endregion

        #region Properties

        protected Server CurrentServer { get; set; }
        protected string ConnectionString { get; set; }

        #endregion

        #region Public Methods

        public string GetSettingValue(ApplicationConfigTypes appCode, string settingName, string existingValue)
        {
            var dac = new ApplicationConfigDataAccess(ConnectionString);
            return dac.GetSettingValue(appCode, settingName, existingValue);
        }

        /// <summary>
        /// Differs from GetSettingValue only in its third argument, a default rather than an
        /// existing value. Both are handed to the data-access method of the same name.
        /// </summary>
        public string GetAndSetValue(ApplicationConfigTypes appCode, string settingName, string defaultValue)
        {
            var dac = new ApplicationConfigDataAccess(ConnectionString);
            return dac.GetAndSetValue(appCode, settingName, defaultValue);
        }

        /// <summary>
        /// Used for settings that can set at the config page for the application. 
        /// However developers can still influence the defaults by directly setting the values in the tables. (Only used for COP)
        /// </summary>
        /// <param name="appCode"></param>
        /// <param name="settingName"></param>
        /// <returns></returns>
        public string GetSettingValueWithoutUpdate(ApplicationConfigTypes appCode, string settingName)
        {
            var dac = new ApplicationConfigDataAccess(ConnectionString);
            return dac.GetSettingValueWithoutUpdate(appCode, settingName);
        }

        public List<ApplicationConfigSetting> GetAllSettingsForApplication(ApplicationConfigTypes appCode)
        {
            var dac = new ApplicationConfigDataAccess(ConnectionString);
            return dac.GetAllSettingsForApplication(appCode);
        }

        public void UpdateSettingValue(ApplicationConfigTypes applicationCode, string settingName, string settingValue)
        {
            var dac = new ApplicationConfigDataAccess(ConnectionString);
            dac.UpdateSettingValue(applicationCode, settingName, settingValue);
        }

        public void DeleteSetting(ApplicationConfigTypes applicationCode, string settingName)
        {
            var dac = new ApplicationConfigDataAccess(ConnectionString);
            dac.DeleteSetting(applicationCode, settingName);
        }



        #endregion

    }
}
