/*
 * Loads the export service's settings each time LoadSettings runs, and the constructor runs it, so
 * a new instance is ready to read. Each value comes from ApplicationConfig under the Export group.
 * Six keys also pass the matching app.config entry as the third argument, while the rest pass
 * fixed literal strings. Numeric and boolean text is turned into typed values through Change, PDF
 * zoom is kept within 50 to 100, and one obsolete key is deleted from the store on every load.
 */
#nullable disable
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;
using System.Configuration;

namespace Trace.Integration.Export.Utilities
{
    public class AppSettings
    {
        private const string TRANSFERQUEUEFILL_XSLTPATH = "TRANSFERQUEUEFILL_XSLTPATH";                                             // LocalPath to XSLT
        private const string LOCAL_CACHE_FILES_DIRECTORY = "LOCAL_CACHE_FILES_DIRECTORY";                                           // LocalFilePath to Cache
        private const string TRANSFERQUEUEFILL_PROCESSINGINTERVALMINUTES = "TRANSFERQUEUEFILL_PROCESSINGINTERVALMINUTES";           // TimeInMinutes
        private const string TRANSFERQUEUEFILL_DAYSBACKTOPULLRECORDS = "TRANSFERQUEUEFILL_DAYSBACKTOPULLRECORDS";                   //DaysBack
        private const string DIAGNOSTICSENABLED = "DIAGNOSTICSENABLED";
        private const string INCLUDE_FAILED_FAXES = "INCLUDE_FAILED_FAXES";
        private const string INCLUDE_DOCUMENT_TYPE_TRANSACTIONS = "INCLUDE_DOCUMENT_TYPE_TRANSACTIONS";
        private const string IS_SERVICE_ACTIVE = "IS_SERVICE_ACTIVE";
        private const string OUTPUT_XML_METAFILE_ONLY = "OUTPUT_XML_METAFILE_ONLY";
        private const string INCLUDE_UNASSIGNED_PATIENTS = "INCLUDE_UNASSIGNED_PATIENTS";
        private const string TRACKER_HOST_NAME = "TRACKER_HOST_NAME";
        private const string CUSTOM_FOOTER_FORMAT = "CUSTOM_FOOTER_FORMAT";
        private const string PDF_IMAGE_ZOOM = "PDF_IMAGE_ZOOM";
        private const string STATUS_AFTER_EXPORT = "STATUS_AFTER_EXPORT";
        private const string TRANSFER_PROCESS_BATCH_SIZE = "TRANSFER_PROCESS_BATCH_SIZE";
        private const string EXPORT_AUDIO_FILE = "EXPORT_AUDIO_FILE";

        /// <summary>
        /// Every constructed instance has already read the store, so callers need no separate load
        /// step.
        /// </summary>
        public AppSettings()
        {
            LoadSettings();
        }

        public string CustomFooterFormat { get; set; }

        public bool IsServiceActive { get; private set; }

        public string StatusAfterExport { get; set; }

        public string TransferQueueFillXsltPath { get; private set; }

        public string LocalCacheFilesDirectory { get; private set; }

        public int TransferQueueFillProcessingIntervalInMinutes { get; private set; }

        public int TransferQueueFillDaysBackToPullRecords { get; private set; }

        public bool IsDiagnosticsEnabled { get; private set; }

        public bool IncludeFailedFaxes { get; private set; }

        public bool IsOutputXmlFileOnly { get; set; }

        public bool IncludeUnassignedPatients { get; set; }

        public string TrackerHostName { get; private set; }

        /// <summary>
        /// Replaced with a new Server on every LoadSettings call, and the ApplicationConfig that
        /// reads the settings is built from this same instance.
        /// </summary>
        public Server CurrentServer { get; private set; }

        public int PdfZoomPercent { get; private set; }

        public int TransferProcessBatchSize { get; private set; }

        public bool ExportAudioFile { get; private set; }

        /// <summary>
        /// Public, so it can be called again to reload. A reload overwrites every property,
        /// including the four with public setters (CustomFooterFormat, StatusAfterExport,
        /// IsOutputXmlFileOnly, IncludeUnassignedPatients) that callers may have changed since the
        /// last load.
        /// </summary>
        public void LoadSettings()
        {
            // Initialize properties
            CurrentServer = new Server();

            // Load settings from registry
            var appConfig = new ApplicationConfig(CurrentServer);
            // For this and the next five settings, the third argument is the app.config entry
            // under the same key name, rather than a fixed literal like the later settings use.
            TransferQueueFillXsltPath = appConfig.GetSettingValue(ApplicationConfigTypes.Export, TRANSFERQUEUEFILL_XSLTPATH, ConfigurationManager.AppSettings[TRANSFERQUEUEFILL_XSLTPATH]);
            LocalCacheFilesDirectory = appConfig.GetSettingValue(ApplicationConfigTypes.Export, LOCAL_CACHE_FILES_DIRECTORY, ConfigurationManager.AppSettings[LOCAL_CACHE_FILES_DIRECTORY]);
            // The interval is in minutes and days back counts days; both pass through
            // Change.ToInt, which receives 10 and 3 as its second argument.
            TransferQueueFillProcessingIntervalInMinutes =
                Change.ToInt(appConfig.GetSettingValue(ApplicationConfigTypes.Export,
                        TRANSFERQUEUEFILL_PROCESSINGINTERVALMINUTES,
                        ConfigurationManager.AppSettings[
                            TRANSFERQUEUEFILL_PROCESSINGINTERVALMINUTES]), 10);

            TransferQueueFillDaysBackToPullRecords =
                Change.ToInt(appConfig.GetSettingValue(ApplicationConfigTypes.Export,
                        TRANSFERQUEUEFILL_DAYSBACKTOPULLRECORDS,
                        ConfigurationManager.AppSettings[
                            TRANSFERQUEUEFILL_DAYSBACKTOPULLRECORDS]), 3);
            IsDiagnosticsEnabled =
                Change.ToBool(appConfig.GetSettingValue(ApplicationConfigTypes.Export, DIAGNOSTICSENABLED,
                    ConfigurationManager.AppSettings[DIAGNOSTICSENABLED]), false);
            IncludeFailedFaxes =  
                Change.ToBool(appConfig.GetSettingValue(ApplicationConfigTypes.Export, INCLUDE_FAILED_FAXES,
                    ConfigurationManager.AppSettings[INCLUDE_FAILED_FAXES]), false);
            // From here on the third argument is a literal string, so these settings never read
            // app.config; the booleans pass "false", and the batch size and zoom pass "100".
            IsServiceActive = Change.ToBool(appConfig.GetSettingValue(ApplicationConfigTypes.Export, IS_SERVICE_ACTIVE, "false"));
            IsOutputXmlFileOnly = Change.ToBool(appConfig.GetSettingValue(ApplicationConfigTypes.Export, OUTPUT_XML_METAFILE_ONLY, "false"));
            IncludeUnassignedPatients = Change.ToBool(appConfig.GetSettingValue(ApplicationConfigTypes.Export, INCLUDE_UNASSIGNED_PATIENTS, "false"));
            TrackerHostName = appConfig.GetSettingValue(ApplicationConfigTypes.Export, TRACKER_HOST_NAME, "http://localhost");
            CustomFooterFormat =
                appConfig.GetSettingValue(ApplicationConfigTypes.Export, CUSTOM_FOOTER_FORMAT, string.Empty);
            StatusAfterExport = 
                appConfig.GetSettingValue(ApplicationConfigTypes.Export, STATUS_AFTER_EXPORT, "PendingIguana");
            // Parsed first and range-checked below, so any out-of-range configured value ends up
            // as 100.
            PdfZoomPercent = Change.ToInt(appConfig.GetSettingValue(ApplicationConfigTypes.Export, PDF_IMAGE_ZOOM, "100"),100);
            TransferProcessBatchSize = Change.ToInt(appConfig.GetSettingValue(ApplicationConfigTypes.Export,
                TRANSFER_PROCESS_BATCH_SIZE, "100"), 100);
            ExportAudioFile = Change.ToBool(appConfig.GetSettingValue(ApplicationConfigTypes.Export, EXPORT_AUDIO_FILE, "false"));

            // Zoom outside 50 to 100 is reset to 100: a configured 150 or 40 becomes 100, while
            // 50, 75 and 100 stay as they are.
            if (PdfZoomPercent > 100 || PdfZoomPercent < 50)
            {
                PdfZoomPercent = 100;
            }
            
            // No longer shall we use INCLUDE_DOCUMENT_TYPE_TRANSACTIONS (leverages TRANSACTION_TYPE in config), residual data added to registry.
            appConfig.DeleteSetting(ApplicationConfigTypes.Export, INCLUDE_DOCUMENT_TYPE_TRANSACTIONS);
        }
    }
}
