/*
 * Keeps process-wide state for the Tracker client in static fields that are filled on first use:
 * the current Server, settings read from the application config file, settings read through
 * ApplicationConfig for that server, and an HTTP link to the Trace API. The server should be set
 * or read first, because the database settings and the API link both read the stored server when
 * they are built. Once built, none of the three cached objects is rebuilt. The API link takes its
 * base address from the database settings and its client credentials through the server's AldavoDb
 * connection string. It then fetches and renews a bearer token, which it attaches to each request
 * message it builds.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Trace.Common.Credentials;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker
{
    /// <summary>
    /// Deal with all global variables
    /// </summary>
    public static class GlobalVar
    {
        /// <summary>
        /// Built once by ServerSettings from whatever server is stored at that moment; nothing here
        /// clears it, so a later server change does not reload it.
        /// </summary>
        private static DbSettings serverSettingsValue;

        /// <summary>
        /// Built once by AppSettings; it stays null if the ConfigSettings constructor throws, so
        /// each later access runs the whole load again.
        /// </summary>
        private static ConfigSettings appSettingsValue;

        /// <summary>
        /// Null until SetCurrentServer or the CurrentServer getter stores one; ServerSettings and
        /// TraceApiConnection read this field directly rather than through CurrentServer.
        /// </summary>
        private static Server currentServerValue = null;

        /// <summary>
        /// Built on the first TraceApiConnection read and then kept, so it holds the base address
        /// and connection string of the server that was current at that time.
        /// </summary>
        private static TraceApiLink traceApiConnectionValue;

        /// <summary>
        /// Set the Current Server object
        /// </summary>
        /// <param name="currentServer"></param>
        public static void SetCurrentServer(Server currentServer)
        {
            // Only replaces the stored server; an already cached ServerSettings or
            // TraceApiConnection keeps the values it took from an earlier server.
            currentServerValue = currentServer;
        }

        #region Properties

        /// <summary>
        /// the current server object connecting to the server, a new server object is created if none has been set yet
        /// </summary>
        public static Server CurrentServer
        {
            get
            {
                if (currentServerValue == null)
                {
                    // Goes through SetCurrentServer so the default server lands in the same field
                    // that ServerSettings and TraceApiConnection read.
                    SetCurrentServer(new Server());
                }
                return currentServerValue;
            }
        }

        /// <summary>
        /// the connection to the trace api endpoint
        /// </summary>
        public static TraceApiLink TraceApiConnection
        {
            get
            {
                // The link needs the server's Aldavo connection string to read its credentials,
                // so it refuses to build before SetCurrentServer or CurrentServer has run.
                if (currentServerValue == null)
                {
                    throw new InvalidOperationException(
                        "A connection to the server must be established before you can create a link to the Trace Api");
                }

                if (traceApiConnectionValue == null)
                {
                    // TraceApiUrl comes from the global setting scope; new Uri throws
                    // UriFormatException if that text is not an absolute URI, and the field then
                    // stays null, so the next read tries again.
                    traceApiConnectionValue = new TraceApiLink(new Uri(ServerSettings.TraceApiUrl), currentServerValue.AldavoDb);
                }

                return traceApiConnectionValue;
            }
        }

        /// <summary>
        /// Returns the settings loaded from the DB1.  Use this for client setttings on a per facility (Server) basis
        /// </summary>
        public static DbSettings ServerSettings
        {
            get
            {
                // With no server stored yet, null is passed and DbSettings loads against a fresh
                // Server it builds itself without storing it here; the result is cached in either
                // case, and an exception during loading leaves the field null.
                return serverSettingsValue ?? (serverSettingsValue = new DbSettings(currentServerValue));
            }
        }

        /// <summary>
        /// Tracker settings from the config file as these are per IIS instance settings
        /// </summary>
        public static ConfigSettings AppSettings
        {
            get
            {
                return appSettingsValue ?? (appSettingsValue = new ConfigSettings());
            }
        }

        #endregion

        #region ConfigSettings

        /// <summary>
        /// Config settings for the Tracker client
        /// </summary>
        public class ConfigSettings
        {
            #region Constructors

            /// <summary>
            /// Every value is read eagerly here, so an invalid cache directory makes construction
            /// itself throw.
            /// </summary>
            public ConfigSettings()
            {
                LoadSettings();
            }

            #endregion

            #region Key Constants

            /// <summary>
            /// These keys are looked up in the appSettings section of the application config file.
            /// </summary>
            private const string SHOW_TRACKER_MESSAGE = "SHOW_TRACKER_MESSAGE";
            private const string LOGIN_COOKIE_LIFETIME_MINUTES = "LOGIN_COOKIE_LIFETIME_MINUTES";
            private const string EMAIL_SERVER = "EMAIL_SERVER";
            private const string LOCAL_CACHE_FILES_DIRECTORY = "LOCAL_CACHE_FILES_DIRECTORY";
            private const string IS_EPIC_INTEGRATION_USING_IP = "IS_EPIC_INTEGRATION_USING_IP";
            private const string EPIC_INTEGRATION_SECURE_IP_LIST = "EPIC_INTEGRATION_SECURE_IP_LIST";
            private const string LOGIN_SCREEN_HELP_TEXT = "LOGIN_SCREEN_HELP_TEXT";
            private const string LOGIN_SCREEN_DISPLAY_RESETPASSWORDLINK = "LOGIN_SCREEN_DISPLAY_RESETPASSWORDLINK";
            private const string TRACKER_SAML_MODE = "TRACKER_SAML_MODE";
            private const string TRACKER_SAML_EMAIL_ATTRIBUTE_NAME = "TRACKER_SAML_EMAIL_ATTRIBUTE_NAME";
            private const string FORCE_SECURE_SESSION_TOKEN = "FORCE_SECURE_SESSION_TOKEN";

            #endregion

            #region Properties

            public bool IsShowingTrackerMessage { get; private set; }

            public int LoginCookieLifetimeMinutes { get; private set; }

            public string EmailServer { get; private set; }

            public string LocalCacheFilesDirectory { get; private set; }

            public bool IsEpicIntegrationUsingIpAddress { get; private set; }

            public string EpicIntegrationIpAddressList { get; private set; }

            public string LoginScreenHelpText { get; private set; }

            public bool IsLoginScreenResetPasswordLinkDisplayed { get; private set; }

            public string TrackerSamlMode { get; private set; }

            public string TrackerSamlEmailAttributeName { get; private set; }

            public bool ForceSecureSessionToken { get; private set; }

            #endregion

            #region Settings Methods

            private void LoadSettings()
            {
                // Each flag hands Change.ToBool the raw config text together with its own
                // fallback: true for the reset link and the tracker message, false for the secure
                // session token.
                IsLoginScreenResetPasswordLinkDisplayed =
                    Change.ToBool(ConfigurationManager.AppSettings[LOGIN_SCREEN_DISPLAY_RESETPASSWORDLINK], true);

                IsShowingTrackerMessage =
                    Change.ToBool(ConfigurationManager.AppSettings[SHOW_TRACKER_MESSAGE], true);

                // The cookie lifetime passes 0 as its fallback to Change.ToInt.
                LoginCookieLifetimeMinutes =
                    Change.ToInt(ConfigurationManager.AppSettings[LOGIN_COOKIE_LIFETIME_MINUTES], 0);

                ForceSecureSessionToken = Change.ToBool(ConfigurationManager.AppSettings[FORCE_SECURE_SESSION_TOKEN], false);

                EmailServer =
                    ConfigurationManager.AppSettings[EMAIL_SERVER];

                // The directory is the only value in this class that is checked; the encode and
                // decode pair hands the config text on to IsValidPath.
                var cacheFilesDirectory = HttpUtility.HtmlEncode(ConfigurationManager.AppSettings[LOCAL_CACHE_FILES_DIRECTORY]);

                LocalCacheFilesDirectory =
                    HttpUtility.HtmlDecode(cacheFilesDirectory);

                if (!LocalCacheFilesDirectory.IsValidPath())
                {
                    // The message quotes the raw config value. Because the exception escapes the
                    // constructor, AppSettings caches nothing and fails the same way on every
                    // access until the setting is corrected.
                    throw new DirectoryNotFoundException("The local tracker cache file location is an invalid location: " +
                                                         ConfigurationManager.AppSettings[LOCAL_CACHE_FILES_DIRECTORY]);
                }

                IsEpicIntegrationUsingIpAddress =
                    Change.ToBool(ConfigurationManager.AppSettings[IS_EPIC_INTEGRATION_USING_IP], false);

                // Kept as one raw string, with no splitting or validation here.
                EpicIntegrationIpAddressList =
                    ConfigurationManager.AppSettings[EPIC_INTEGRATION_SECURE_IP_LIST];

                LoginScreenHelpText = ConfigurationManager.AppSettings[LOGIN_SCREEN_HELP_TEXT];

                // A missing or empty mode becomes "default"; IsNullOrEmpty does not treat
                // whitespace as empty, so a value of spaces is kept as it is.
                TrackerSamlMode = (string.IsNullOrEmpty(ConfigurationManager.AppSettings[TRACKER_SAML_MODE]) ? "default" : ConfigurationManager.AppSettings[TRACKER_SAML_MODE]);

                // A missing value is normalised to an empty string, so this property is never
                // null.
                TrackerSamlEmailAttributeName = string.IsNullOrEmpty(ConfigurationManager.AppSettings[TRACKER_SAML_EMAIL_ATTRIBUTE_NAME]) ? string.Empty : ConfigurationManager.AppSettings[TRACKER_SAML_EMAIL_ATTRIBUTE_NAME];
            }

            #endregion
        }

        #endregion

        #region DbSettings

        /// <summary>
        /// Settings from the loaded from the DB1
        /// </summary>
        public class DbSettings
        {

            #region Constructors

            /// <summary>
            /// A null server is replaced by a new Server, so loading always has a server to build
            /// its ApplicationConfig from.
            /// </summary>
            public DbSettings(Server currentServer)
            {
                LoadSettings(currentServer ?? new Server());
            }

            #endregion

            #region Key Constants

            /// <summary>
            /// Keys name entries read through ApplicationConfig and, for most of them, an entry of
            /// the same name in the config file; the audio password key is spelled in a different
            /// case from the rest.
            /// </summary>
            private const string ADVANCED_SEARCH_USE_MERGE = "ADVANCED_SEARCH_USE_MERGE";
            private const string AUDIO_ENCRYPTION_PASSWORD = "AudioEncryptionPassword";
            private const string BYPASS_LOCAL_LOGIN = "BYPASS_LOCAL_LOGIN";
            private const string CALL_QUALITY_MANAGER_URL = "CALL_QUALITY_MANAGER_URL";
            private const string DISABLE_QUICK_SEARCH_RANGES = "DISABLE_QUICK_SEARCH_RANGES";
            private const string DISABLE_QUICK_SEARCH_TYPES = "DISABLE_QUICK_SEARCH_TYPES";
            private const string DISPLAY_IMAGE_SEARCH = "DISPLAY_IMAGE_SEARCH";
            private const string DOCUMENT_INDEXING_TRAINING_ENABLED = "DOCUMENT_INDEXING_TRAINING_ENABLED";
            private const string ENABLE_EPIC_HAR_SEARCH_OPTION = "ENABLE_EPIC_HAR_SEARCH_OPTION";
            private const string ENABLE_FAX_MUST_HAVE_INDEX_TO_COMPLETE = "ENABLE_FAX_MUST_HAVE_INDEX_TO_COMPLETE";
            private const string ENABLE_FEEDBACK_SUBMIT = "ENABLE_FEEDBACK_SUBMIT";
            private const string ENABLE_PROCESSING_REPORT = "ENABLE_PROCESSING_REPORT";
            private const string ENABLE_QUALITY_SCORING_EMAILS = "ENABLE_QUALITY_SCORING_EMAILS";
            private const string ENABLE_SAVED_PATIENT_SEARCH = "ENABLE_SAVED_PATIENT_SEARCH";
            private const string ENABLE_SINGLE_PAGE_DOC_LETTER_FORMAT = "ENABLE_SINGLE_PAGE_DOC_LETTER_FORMAT";
            private const string ENABLE_TARGET_SHEET_TOOL = "ENABLE_TARGET_SHEET_TOOL";
            private const string FAILED_FAX_CHECK_DAYS_BACK = "FAILED_FAX_CHECK_DAYS_BACK";
            private const string FORMS_DIRECTORY_LEGACY = "FORMS_DIRECTORY_LEGACY";
            private const string GLOBAL_AD_DOMAIN = "GLOBAL_AD_DOMAIN";
            private const string GLOBAL_AD_LOGIN_ENABLED = "GLOBAL_AD_LOGIN_ENABLED";
            private const string GLOBAL_TRACE_INTEGRATION_API_URL = "GLOBAL_TRACE_INTEGRATION_API_URL";
            private const string INBOUND_FAX_DISPLAY_CONFIRMATION = "INBOUND_FAX_DISPLAY_CONFIRMATION";
            private const string INDEXING_RULES_AND_VALIDATION = "INDEXING_RULES_AND_VALIDATION";
            private const string INITIAL_FAX_ZOOM = "INITIAL_FAX_ZOOM";
            private const string IS_COOKIE_INVALIDATION_ENABLED = "IS_COOKIE_INVALIDATION_ENABLED";
            private const string MAX_DAYS_OLD_AUDIO_FILES = "MAX_DAYS_OLD_AUDIO_FILES";
            private const string NEXIDIA_API_URL = "NEXIDIA_API_URL";
            private const string PATIENT_MANUAL_UNASSIGNED_RECONCILE = "PATIENT_MANUAL_UNASSIGNED_RECONCILE";
            private const string PATIENT_SEARCH_ENFORCE_MINIMUM_FIELDS = "PATIENT_SEARCH_ENFORCE_MINIMUM_FIELDS";
            private const string QUALITY_DATA_STORAGE_PATH = "QUALITY_DATA_STORAGE_PATH";
            private const string SCREEN_RECORDING_API_BASE_URL = "SCREEN_RECORDING_API_BASE_URL";
            private const string TELLUS_LINK = "TELLUS_LINK";
            private const string TIMEZONE_OFFSET_HOURS = "TIMEZONE_OFFSET_HOURS";
            private const string TRACE_API_ENDPOINTS = "TRACE_API_ENDPOINTS";
            private const string TRACE_HELP_LINK = "TRACE_HELP_LINK";
            private const string TRACKER_SESSION_TIMEOUT_SECONDS = "TRACKER_SESSION_TIMEOUT_SECONDS";
            private const string TRANSCRIPTION_MODE = "TRANSCRIPTION_MODE";
            private const string USE_FULL_TEXT_INDEXING = "USE_FULL_TEXT_INDEXING";
            private const string USER_DOCUMENT_STORAGE_PATH = "USER_DOCUMENT_STORAGE_PATH";
            private const string WORKLIST_REFRESH_MINUTES = "WORKLIST_REFRESH_MINUTES";
            #endregion

            #region Properties

            public string AudioEncryptionPassword { get; private set; }

            public string CallQualityManagerDetailUrl { get; private set; }

            public string DirectViewBaseUrl { get; private set; }

            public string DisabledQuickSearchRanges { get; private set; }

            public string DisabledQuickSearchTypes { get; private set; }

            public string DownloadFormsDirectory { get; private set; }

            public string EnableSavedPatientSearch { get; private set; }

            public int FailedFaxCheckDaysBack { get; private set; }

            /// <summary>
            /// This property and a few others (cookie invalidation, minimum search fields, session
            /// timeout, full text indexing, worklist cycle) have public setters, so code outside
            /// can change them on the cached instance after loading.
            /// </summary>
            public string GlobalActiveDirectoryDomain { get; set; }

            public bool GlobalIsActiveDirectoryLoginEnabled { get; set; }

            public string InitialImageDefaultZoomPercentage { get; private set; }

            public bool IsAdvancedSearchUsingMerge { get; private set; }

            public bool IsCookieInvalidationEnabled { get; set; }

            public bool IsDisplayingFeedbackButton { get; private set; }

            public bool IsDisplayingInboundFaxDisplayConfirmation { get; private set; }

            public bool IsDocumentIndexingTrainingEnabled { get; private set; }

            public bool IsEnableEpicHarSearchOption { get; private set; }

            public bool IsEnableFaxMustBeIndexedToComplete { get; private set; }

            public bool IsEnableFaxProcessingTimesReport { get; private set; }

            public bool IsEnableSinglePageDocFormat { get; private set; }

            public bool IsImageSearchEnabled { get; private set; }

            public bool IsPatientManualUnassignedEnabled { get; private set; }

            public bool IsPatientSearchEnforceMinimumFields { get; set; }

            public bool IsScorecardEmailEnabled { get; private set; }

            public bool IsTargetSheetToolEnabled { get; private set; }

            public int MaxDaysOldAudioFiles { get; private set; }

            public string NexidiaBaseApiUrl { get; private set; }

            public string QualityDataStoragePath { get; private set; }

            public string ScreenRecordingApiBaseUrl { get; private set; }

            public int TimeZoneOffsetHours { get; private set; }

            public TraceApiEndpointsEnabled TraceApiEndpoints { get; private set; }

            public string TraceApiUrl { get; private set; }

            public string TraceHelpLink { get; private set; }

            public string TraceTellUsLink { get; private set; }

            public string TrackerSessionTimeoutSeconds { get; set; }

            public string TranscriptionMode { get; private set; }

            public bool UseFullTextIndexing { get; set; }

            public string UserDocumentStoragePath { get; private set; }

            public int WorklistRefreshCycle { get; set; }


            #endregion

            #region Settings Methods

            private void LoadSettings(Server currentServer)
            {

                // A fresh ApplicationConfig is built for each load; per-facility values are read
                // from the server scope unless the bypass flag below is set.
                var settingsManager = new ApplicationConfig(currentServer);
                var facilityId = ApplicationConfigTypes.Server;

                // When local login is bypassed, settings are read from the Aldavo scope instead
                // of the per-server scope; the same rule is repeated in the indexing-rules methods
                // and must stay in step with this one.
                if (Change.ToBool(ConfigurationManager.AppSettings[BYPASS_LOCAL_LOGIN], false))
                {
                    facilityId = ApplicationConfigTypes.Aldavo;
                }

                // The calls below all follow one pattern: GetSettingValue gets the scope, the key,
                // and a third argument that is either that key's config-file value or a hard-coded
                // string. Its result is then stored as-is or converted.
                AudioEncryptionPassword = settingsManager.GetSettingValue(facilityId, AUDIO_ENCRYPTION_PASSWORD, ConfigurationManager.AppSettings[AUDIO_ENCRYPTION_PASSWORD]);

                // A config value that is missing or only whitespace is swapped for a built-in
                // relative path before it is passed as the third argument.
                CallQualityManagerDetailUrl = settingsManager.GetSettingValue(facilityId, CALL_QUALITY_MANAGER_URL, (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[CALL_QUALITY_MANAGER_URL]) ? "/trackerdotnet/tracker/quality.html" : ConfigurationManager.AppSettings[CALL_QUALITY_MANAGER_URL]));

                DisabledQuickSearchTypes = settingsManager.GetSettingValue(facilityId, DISABLE_QUICK_SEARCH_TYPES, ConfigurationManager.AppSettings[DISABLE_QUICK_SEARCH_TYPES]);

                DisabledQuickSearchRanges = settingsManager.GetSettingValue(facilityId, DISABLE_QUICK_SEARCH_RANGES, ConfigurationManager.AppSettings[DISABLE_QUICK_SEARCH_RANGES]);

                DownloadFormsDirectory = settingsManager.GetSettingValue(facilityId, FORMS_DIRECTORY_LEGACY, ConfigurationManager.AppSettings[FORMS_DIRECTORY_LEGACY]);

                EnableSavedPatientSearch = settingsManager.GetSettingValue(facilityId, ENABLE_SAVED_PATIENT_SEARCH, ConfigurationManager.AppSettings[ENABLE_SAVED_PATIENT_SEARCH]);

                InitialImageDefaultZoomPercentage = settingsManager.GetSettingValue(facilityId, INITIAL_FAX_ZOOM, ConfigurationManager.AppSettings[INITIAL_FAX_ZOOM]);

                // Merge mode passes true as its fallback to Change.ToBool, unlike the false used
                // by most flags below.
                IsAdvancedSearchUsingMerge = Change.ToBool(settingsManager.GetSettingValue(facilityId, ADVANCED_SEARCH_USE_MERGE, ConfigurationManager.AppSettings[ADVANCED_SEARCH_USE_MERGE]), true);

                // Convert.ToBoolean accepts only "true" or "false" in any letter case, with
                // surrounding whitespace, and returns false for null. Any other text, such as "1"
                // or "yes", throws FormatException and aborts the whole load, so ServerSettings
                // stays uncached.
                IsDocumentIndexingTrainingEnabled = Convert.ToBoolean(settingsManager.GetSettingValue(facilityId, DOCUMENT_INDEXING_TRAINING_ENABLED, ConfigurationManager.AppSettings[DOCUMENT_INDEXING_TRAINING_ENABLED]));

                // Same Convert.ToBoolean rules as the line above apply to the feedback button
                // flag.
                IsDisplayingFeedbackButton = Convert.ToBoolean(settingsManager.GetSettingValue(facilityId, ENABLE_FEEDBACK_SUBMIT, ConfigurationManager.AppSettings[ENABLE_FEEDBACK_SUBMIT]));

                IsDisplayingInboundFaxDisplayConfirmation = Change.ToBool(settingsManager.GetSettingValue(facilityId, INBOUND_FAX_DISPLAY_CONFIRMATION, ConfigurationManager.AppSettings[INBOUND_FAX_DISPLAY_CONFIRMATION]), false);

                // The config file is not consulted here: the third argument is the literal "true",
                // and Change.ToBool is also given true.
                IsCookieInvalidationEnabled = Change.ToBool(settingsManager.GetSettingValue(facilityId, IS_COOKIE_INVALIDATION_ENABLED, "true"), true);

                IsEnableEpicHarSearchOption = Change.ToBool(settingsManager.GetSettingValue(facilityId, ENABLE_EPIC_HAR_SEARCH_OPTION, ConfigurationManager.AppSettings[ENABLE_EPIC_HAR_SEARCH_OPTION]), false);

                IsEnableFaxMustBeIndexedToComplete = Change.ToBool(settingsManager.GetSettingValue(facilityId, ENABLE_FAX_MUST_HAVE_INDEX_TO_COMPLETE, ConfigurationManager.AppSettings[ENABLE_FAX_MUST_HAVE_INDEX_TO_COMPLETE]), false);

                IsEnableFaxProcessingTimesReport = Change.ToBool(settingsManager.GetSettingValue(facilityId, ENABLE_PROCESSING_REPORT, ConfigurationManager.AppSettings[ENABLE_PROCESSING_REPORT]), false);

                IsEnableSinglePageDocFormat = Change.ToBool(settingsManager.GetSettingValue(facilityId, ENABLE_SINGLE_PAGE_DOC_LETTER_FORMAT, ConfigurationManager.AppSettings[ENABLE_SINGLE_PAGE_DOC_LETTER_FORMAT]), false);

                IsImageSearchEnabled = Change.ToBool(settingsManager.GetSettingValue(facilityId, DISPLAY_IMAGE_SEARCH, ConfigurationManager.AppSettings[DISPLAY_IMAGE_SEARCH]), false);

                IsPatientManualUnassignedEnabled = Change.ToBool(settingsManager.GetSettingValue(facilityId, PATIENT_MANUAL_UNASSIGNED_RECONCILE, ConfigurationManager.AppSettings[PATIENT_MANUAL_UNASSIGNED_RECONCILE]), false);

                // Like cookie invalidation, this passes a literal "false" rather than a
                // config-file value.
                IsScorecardEmailEnabled = Change.ToBool(settingsManager.GetSettingValue(facilityId, ENABLE_QUALITY_SCORING_EMAILS, "false"), false);

                IsTargetSheetToolEnabled = Change.ToBool(settingsManager.GetSettingValue(facilityId, ENABLE_TARGET_SHEET_TOOL, ConfigurationManager.AppSettings[ENABLE_TARGET_SHEET_TOOL]), false);

                // Called without a second argument, unlike the other Change.ToInt calls in this
                // method.
                FailedFaxCheckDaysBack = Change.ToInt(settingsManager.GetSettingValue(facilityId, FAILED_FAX_CHECK_DAYS_BACK, ConfigurationManager.AppSettings[FAILED_FAX_CHECK_DAYS_BACK]));

                // Audio file age passes 30 as its fallback to Change.ToInt.
                MaxDaysOldAudioFiles = Change.ToInt(settingsManager.GetSettingValue(facilityId, MAX_DAYS_OLD_AUDIO_FILES, ConfigurationManager.AppSettings[MAX_DAYS_OLD_AUDIO_FILES]), 30);

                // The config value is used when it is not blank; otherwise a built-in address is
                // passed instead.
                NexidiaBaseApiUrl = settingsManager.GetSettingValue(facilityId, NEXIDIA_API_URL, (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[NEXIDIA_API_URL]) ? "http://nexidiademo.internal.example/nexidia" : ConfigurationManager.AppSettings[NEXIDIA_API_URL]));

                // A fixed drive path is passed; the config file is not read for this key.
                QualityDataStoragePath = settingsManager.GetSettingValue(facilityId, QUALITY_DATA_STORAGE_PATH, "D:\\TraceQualityAttachments");

                // The config-file lookup uses the key "ScreenRecordingApiBaseUrl", not the
                // SCREEN_RECORDING_API_BASE_URL constant used for the ApplicationConfig lookup, so
                // the two stores spell this setting differently.
                ScreenRecordingApiBaseUrl = settingsManager.GetSettingValue(facilityId, SCREEN_RECORDING_API_BASE_URL, (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["ScreenRecordingApiBaseUrl"]) ? "/screenrecording/" : ConfigurationManager.AppSettings["ScreenRecordingApiBaseUrl"]));

                TimeZoneOffsetHours = Change.ToInt(settingsManager.GetSettingValue(facilityId, TIMEZONE_OFFSET_HOURS, ConfigurationManager.AppSettings[TIMEZONE_OFFSET_HOURS]), 0);

                // The built-in JSON uses unquoted property names, which Json.NET accepts, and sets
                // every flag to false. Text that is not valid JSON makes DeserializeObject throw,
                // and the whole load fails.
                TraceApiEndpoints = JsonConvert.DeserializeObject<TraceApiEndpointsEnabled>(settingsManager.GetSettingValue(facilityId, TRACE_API_ENDPOINTS, "{image: false, imageRotation: false, fileGetOperations: false, patientHandling: false}"));

                TraceHelpLink = settingsManager.GetSettingValue(facilityId, TRACE_HELP_LINK, ConfigurationManager.AppSettings[TRACE_HELP_LINK]);

                // A blank config value becomes "human" before it is passed on.
                TranscriptionMode = settingsManager.GetSettingValue(facilityId, TRANSCRIPTION_MODE, (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[TRANSCRIPTION_MODE]) ? "human" : ConfigurationManager.AppSettings[TRANSCRIPTION_MODE]));

                // The built-in link contains a {0} format placeholder, so callers need to fill it
                // with string.Format before use.
                TraceTellUsLink = settingsManager.GetSettingValue(facilityId, TELLUS_LINK, (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[TELLUS_LINK]) ? "https://www.feedback-portal.example/feedback/index.cfm?data={0}" : ConfigurationManager.AppSettings[TELLUS_LINK]));

                // Kept as text; the built-in "900" seconds is 15 minutes.
                TrackerSessionTimeoutSeconds = settingsManager.GetSettingValue(facilityId, TRACKER_SESSION_TIMEOUT_SECONDS, "900");

                UserDocumentStoragePath = settingsManager.GetSettingValue(facilityId, USER_DOCUMENT_STORAGE_PATH, (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[USER_DOCUMENT_STORAGE_PATH]) ? "D:\\TraceUserDocuments" : ConfigurationManager.AppSettings[USER_DOCUMENT_STORAGE_PATH]));

                // Minutes become milliseconds: the built-in "3" gives 3 * 60000 = 180000. Above
                // 35791 minutes the product exceeds int range and, in the default unchecked
                // context, wraps to a wrong value.
                WorklistRefreshCycle = Change.ToInt(settingsManager.GetSettingValue(facilityId, WORKLIST_REFRESH_MINUTES, "3")) * 60000;

                // From here on, the global scope is used whatever BYPASS_LOCAL_LOGIN says. The
                // config-file keys AD_DOMAIN and AD_LOGIN_ENABLED differ from the key names passed
                // to ApplicationConfig.
                GlobalActiveDirectoryDomain = settingsManager.GetSettingValue(ApplicationConfigTypes.GlobalSetting, GLOBAL_AD_DOMAIN, ConfigurationManager.AppSettings["AD_DOMAIN"]);

                // No explicit fallback is given to Change.ToBool here, unlike the flags read from
                // the facility scope.
                GlobalIsActiveDirectoryLoginEnabled = Change.ToBool(settingsManager.GetSettingValue(ApplicationConfigTypes.GlobalSetting, GLOBAL_AD_LOGIN_ENABLED, (ConfigurationManager.AppSettings["AD_LOGIN_ENABLED"])));

                IsPatientSearchEnforceMinimumFields = Change.ToBool(settingsManager.GetSettingValue(ApplicationConfigTypes.GlobalSetting, PATIENT_SEARCH_ENFORCE_MINIMUM_FIELDS, "false"));

                UseFullTextIndexing = Change.ToBool(settingsManager.GetSettingValue(ApplicationConfigTypes.GlobalSetting, USE_FULL_TEXT_INDEXING, "false"));

                // TraceApiConnection turns this text into the link's base address, so it must be
                // an absolute URI by the time the link is first built.
                TraceApiUrl = settingsManager.GetSettingValue(ApplicationConfigTypes.GlobalSetting, GLOBAL_TRACE_INTEGRATION_API_URL, "https://FACILITY_URL/TraceIntegration");
            }

            /// <summary>
            /// Update the setting of the IndexingRulesAndValidation setting
            /// </summary>
            /// <param name="currentServer"></param>
            /// <param name="settingValue">string - the new setting value</param>
            public void UpdateIndexingRulesAndValidation(Server currentServer, string settingValue = "")
            {
                // Uses a fresh ApplicationConfig for the given server, which is not null-checked
                // the way the constructor checks its server. The default settingValue writes an
                // empty string.
                var settingsManager = new ApplicationConfig(currentServer);
                var facilityId = ApplicationConfigTypes.Server;
                if (Change.ToBool(ConfigurationManager.AppSettings[BYPASS_LOCAL_LOGIN], false))
                {
                    facilityId = ApplicationConfigTypes.Aldavo;
                }

                // No property of this DbSettings instance is changed, because the indexing rules
                // are not loaded into a cached property.
                settingsManager.UpdateSettingValue(facilityId, INDEXING_RULES_AND_VALIDATION, settingValue);
            }

            /// <summary>
            /// Get the indexing validation and rules setting
            /// </summary>
            /// <param name="currentServer"></param>
            /// <returns>string</returns>
            public string GetIndexingRulesAndValidation(Server currentServer)
            {
                var settingsManager = new ApplicationConfig(currentServer);
                var facilityId = ApplicationConfigTypes.Server;
                if (Change.ToBool(ConfigurationManager.AppSettings[BYPASS_LOCAL_LOGIN], false))
                {
                    facilityId = ApplicationConfigTypes.Aldavo;
                }

                // Read again on every call, so a value written by UpdateIndexingRulesAndValidation
                // shows up on the next read; an empty string is passed as the third argument.
                return settingsManager.GetSettingValue(facilityId, INDEXING_RULES_AND_VALIDATION, string.Empty);
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Helper object for creating connection to the Trace Api Endpoint
        /// </summary>
        public class TraceApiLink
        {
            /// <summary>
            /// Expiration starts a day in the past, so the first BuildRequestMessage always
            /// triggers a token fetch.
            /// </summary>
            public TraceApiLink(Uri baseUrl, string aldavoConnectionString)
            {
                // One HttpClient for each link; since GlobalVar caches a single link, all callers
                // share this client and its base address.
                clientConnection = new HttpClient {BaseAddress = baseUrl};
                expiration = DateTime.Now.AddDays(-1);
                connectionString = aldavoConnectionString;
            }

            private HttpClient clientConnection { get; }

            /// <summary>
            /// Last bearer token received. It is kept after a failed renewal, but expiration then
            /// lies in the past, so CheckAuthorizationAccess rejects it.
            /// </summary>
            public string access_token { get; set; }

            private string connectionString { get; }

            private DateTime expiration { get; set; }

            private int expires_in { get; set; }

            public HttpClient TraceApi => clientConnection;

            private DateTime obtained { get; set; }

            private string token_type { get; set; }

            /// <summary>
            /// Read again from the credential store on each renewal, so changed credentials take
            /// effect at the next renewal.
            /// </summary>
            private Credential TraceApiOauthCredentials { get; set; }

            public async Task<HttpRequestMessage> BuildRequestMessage(string apiEndpoint, HttpMethod method)
            {
                // The token is checked, and renewed if needed, before any message is created.
                if (await CheckAuthorizationAccess())
                {
                    // The address is plain text concatenation of the base address string and
                    // apiEndpoint, with no Uri combining rules. The endpoint text therefore has to
                    // supply the slash between them when the base has none.
                    var returnMessage = new HttpRequestMessage(method, new Uri(TraceApi.BaseAddress + apiEndpoint));
                    // TryAddWithoutValidation skips header format checks, and its bool result is
                    // ignored.
                    returnMessage.Headers.TryAddWithoutValidation("Authorization", "Bearer " + access_token);

                    return returnMessage;
                }

                // Reached when no usable token exists after renewal; only exceptions raised inside
                // the token request's try block are logged by Reauthenticate.
                throw new InvalidOperationException("Unable to build message for Trace API. Check logging.");
            }

            private async Task<bool> CheckAuthorizationAccess()
            {
                // Renewal happens only after expiration, which is already set five seconds before
                // the real token expiry.
                if (DateTime.Now > expiration)
                {
                    //re-authenticate
                    await Reauthenticate();
                }

                // After any renewal attempt, a missing token, a missing type, or a still-past
                // expiration counts as failure. A failed renewal always leaves expiration in the
                // past, so this returns false and the next call tries again.
                if (String.IsNullOrEmpty(access_token) ||
                    String.IsNullOrEmpty(token_type) ||
                    expiration < DateTime.Now)
                {
                    return false;
                }
                return true;
            }

            private async Task Reauthenticate()
            {
                // The credential lookup sits outside the try block, so its exceptions propagate
                // out of BuildRequestMessage instead of being logged here.
                var credMgr = new Credentials(connectionString);
                TraceApiOauthCredentials = credMgr.GetCredential(CredentialType.TraceApiOauthCredential);

                if (TraceApiOauthCredentials == null)
                {
                    // With no stored credential, the link is marked expired without contacting the
                    // API.
                    expiration = DateTime.Now.AddDays(-1);
                    return;
                }

                try
                {
                    // HTTP Basic value: base64 of the ASCII bytes of "user:password";
                    // Encoding.ASCII turns any non-ASCII character into a question mark.
                    var postBody = Convert.ToBase64String(Encoding.ASCII.GetBytes(TraceApiOauthCredentials.UserName + ":" + TraceApiOauthCredentials.Password));

                    // The token path is appended by text concatenation, the same way
                    // BuildRequestMessage forms its address.
                    var requestMessage = new HttpRequestMessage(HttpMethod.Post, new Uri(TraceApi.BaseAddress + "/api/token"));
                    requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", postBody);
                    // Requests a client_credentials grant as a form-encoded body.
                    requestMessage.Content = new StringContent("grant_type=client_credentials");
                    requestMessage.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded")
                    {
                        CharSet = "UTF-8"
                    };

                    // A non-success status does not throw here; it is handled by the else branch
                    // below.
                    var response = await TraceApi.SendAsync(requestMessage);

                    if (response.IsSuccessStatusCode)
                    {
                        obtained = DateTime.Now;
                        // Parsed as dynamic, so missing or mistyped fields fail only when read or
                        // converted below, and that failure is caught by the catch block.
                        dynamic accessToken = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());

                        access_token = accessToken.access_token;
                        token_type = accessToken.token_type;
                        // Worked example: an expires_in of 3600 sets expiration 3595 seconds after
                        // obtained. An expires_in of 5 or less puts expiration at or before
                        // obtained, so CheckAuthorizationAccess rejects the new token at once.
                        expires_in = accessToken.expires_in;

                        // subtract 5 seconds as a safety margin before the token expires
                        expiration = obtained.AddSeconds(expires_in - 5);
                    }
                    else
                    {
                        // A refused request marks the link expired, so BuildRequestMessage throws,
                        // and the next call tries to renew again.
                        expiration = DateTime.Now.AddDays(-1);
                    }
                }
                catch (Exception ex)
                {
                    // Logged with Error severity and not rethrown; the caller learns of the
                    // failure only through the InvalidOperationException from BuildRequestMessage.
                    Log.LogException(ApplicationEnum.Aldavo, "TraceApiLink.Reauthenticate", "Unable to authenticate against TraceApi", ex, System.Diagnostics.TraceEventType.Error);
                    expiration = DateTime.Now.AddDays(-1);
                }
            }
        }
    }
}
