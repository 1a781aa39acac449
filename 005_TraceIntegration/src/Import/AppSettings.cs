/*
 * Reads the import service's settings from the application configuration tied to a Server.
 * LoadSettings, which the constructor runs, fixes the service switch, polling interval, indexing
 * timeout and RabbitMQ address as properties. The generic-import properties instead query the
 * store again on every read. TurnOffGenericImport writes the stored active flag as "false", and
 * later reads of IsGenericImportActive pick that value up.
 */
namespace Trace.Integration.Import
{
    using LandaRen.Core.Servers;
    using LandaRen.Core.Utilities;
    
    public class AppSettings
	{
        /// <summary>
        /// These are the setting keys as stored. Where a key has a default, that default is the
        /// value passed to GetSettingValue in LoadSettings.
        /// </summary>
        const string GENERIC_IMPORT_FILE_FILTER = "GENERIC_IMPORT_FILE_FILTER";
        const string GENERIC_IMPORT_FILE_FILTER_DEFAULT = "*.pdf";
        const string GENERIC_IMPORT_IS_ACTIVE = "GENERIC_IMPORT_IS_ACTIVE";
        const string GENERIC_IMPORT_SHARE_DIRECTORY = "GENERIC_IMPORT_SHARE_DIRECTORY";
        const string GENERIC_IMPORT_SHARE_DIRECTORY_DEFAULT = "D:\\GenericImportShare";
        const string GENERIC_IMPORT_TEAMID = "GENERIC_IMPORT_TEAMID";
        const string GENERIC_IMPORT_USERID = "GENERIC_IMPORT_USERID";
        const string IS_SERVICE_ACTIVE = "IS_SERVICE_ACTIVE";
        const string POLL_INTERVAL = "POLL_INTERVAL";
        const int POLL_INTERVAL_DEFAULT = 30;
        const string ABORT_DOCUMENT_INDEXING_AFTER_SECONDS = "ABORT_DOCUMENT_INDEXING_AFTER_SECONDS";
        const int ABORT_DOCUMENT_INDEXING_AFTER_SECONDS_DEFAULT = 300;
        const string RABBITMQ_ADDRESS = "RABBITMQ_ADDRESS";
        const string RABBITMQ_ADDRESS_DEFAULT = "localhost";

        /// <summary>
		/// Constructs an instance of the AppSettings class.
		/// </summary>
		public AppSettings()
		{
			// Loading runs at construction, so CurrentServer is set before TurnOffGenericImport or
			// any generic-import property uses it.
			LoadSettings();
		}

        /// <summary>
        /// The source that will appear in the event log.
        /// </summary>
        public static string EventLogSource
		{
			get
			{
				return "TraceImportService";
			}
		}

		/// <summary>
		/// The server object for the database.
		/// </summary>
		public Server CurrentServer { get; private set; }

		public string GenericImportFileFilter
		{
			get
			{
				// Each access builds a new ApplicationConfig and reads the Import category again,
				// so nothing is cached between reads.
				return GetConfigSettingValueWithoutUpdate(GENERIC_IMPORT_FILE_FILTER);
			}
		}

		public string GenericImportShareDirectory
		{
			get
			{
				return GetConfigSettingValueWithoutUpdate(GENERIC_IMPORT_SHARE_DIRECTORY);
			}
		}

		public string GenericImportTeamId
		{
			get
			{
				return GetConfigSettingValueWithoutUpdate(GENERIC_IMPORT_TEAMID);
			}
		}

		public string GenericImportUserId
		{
			get
			{
				return GetConfigSettingValueWithoutUpdate(GENERIC_IMPORT_USERID);
			}
		}

		public bool IsGenericImportActive
		{
			get
			{
				return Change.ToBool(GetConfigSettingValueWithoutUpdate(GENERIC_IMPORT_IS_ACTIVE), false);
			}
		}
        
		public bool IsServiceActive { get; private set; }

        public int PollingInterval { get; private set; }

        public int AbortDocumentIndexingAfterSeconds { get; private set; }


        public string RabbitMqAddress { get; private set; }

        public void LoadSettings()
		{
			// Each call replaces CurrentServer, which the generic-import reads and
			// TurnOffGenericImport use from then on.
			CurrentServer = new Server();
			ApplicationConfig _app_settings = new ApplicationConfig(CurrentServer);

			IsServiceActive = Change.ToBool(_app_settings.GetSettingValue(ApplicationConfigTypes.Import, IS_SERVICE_ACTIVE, "false"));
			// The default goes in twice: once as the value passed to the store and once as the
			// second argument to Change.ToInt.
			PollingInterval = Change.ToInt(_app_settings.GetSettingValue(ApplicationConfigTypes.Import, POLL_INTERVAL, POLL_INTERVAL_DEFAULT.ToString()), POLL_INTERVAL_DEFAULT);
			// This value comes from the Crsl category, not Import. RabbitMqAddress below comes
			// from GeneralSystem.
			AbortDocumentIndexingAfterSeconds = Change.ToInt(_app_settings.GetSettingValue(ApplicationConfigTypes.Crsl, ABORT_DOCUMENT_INDEXING_AFTER_SECONDS, ABORT_DOCUMENT_INDEXING_AFTER_SECONDS_DEFAULT.ToString()), ABORT_DOCUMENT_INDEXING_AFTER_SECONDS_DEFAULT);
            RabbitMqAddress = _app_settings.GetSettingValue(ApplicationConfigTypes.GeneralSystem, RABBITMQ_ADDRESS, RABBITMQ_ADDRESS_DEFAULT);

            // These five reads drop their results. The matching properties fetch the same keys
            // again through GetConfigSettingValueWithoutUpdate.
            _app_settings.GetSettingValue(ApplicationConfigTypes.Import, GENERIC_IMPORT_SHARE_DIRECTORY, GENERIC_IMPORT_SHARE_DIRECTORY_DEFAULT);
			_app_settings.GetSettingValue(ApplicationConfigTypes.Import, GENERIC_IMPORT_FILE_FILTER, GENERIC_IMPORT_FILE_FILTER_DEFAULT);
			_app_settings.GetSettingValue(ApplicationConfigTypes.Import, GENERIC_IMPORT_TEAMID, "");
			_app_settings.GetSettingValue(ApplicationConfigTypes.Import, GENERIC_IMPORT_USERID, "");
			_app_settings.GetSettingValue(ApplicationConfigTypes.Import, GENERIC_IMPORT_IS_ACTIVE, "false");
		}

		/// <summary>
		/// To be called when an error condition presents itself.  The generic import will not work for
		/// a while, until it is tuned by an administrator.
		/// </summary>
		public  void TurnOffGenericImport()
		{
			ApplicationConfig _app_settings = new ApplicationConfig(CurrentServer);
			// This changes the stored value, not a field. Because IsGenericImportActive rereads
			// the store on each access, the next read sees it.
			_app_settings.UpdateSettingValue(ApplicationConfigTypes.Import, GENERIC_IMPORT_IS_ACTIVE, "false");
		}
        
        /// <summary>
        /// Returns the setting value, and does not attempt to update the current ApplicationConfig object.
        /// </summary>
        /// <param name="settingName">The name of the setting, as it is persisted in the database.</param>
        string GetConfigSettingValueWithoutUpdate(string settingName)
        {
            ApplicationConfig _app_settings = new ApplicationConfig(CurrentServer);
            return _app_settings.GetSettingValueWithoutUpdate(ApplicationConfigTypes.Import, settingName);
        }   
    }
}
