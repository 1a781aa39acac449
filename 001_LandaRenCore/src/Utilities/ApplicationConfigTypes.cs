namespace LandaRen.Core.Utilities
{
	public enum ApplicationConfigTypes
	{
		/// <summary>
		/// Values are fixed and have gaps, so existing numbers must not be reused or shifted.
		/// </summary>
		ImageService		= 1,
		PrintService		= 2,
		DataExportService	= 5,
		ImportService		= 6,
		ArchiveService		= 8,
		SecureSendUploader	= 15,
		BackgroundTaskService = 18,
		ScheduledReportProcessorService = 20,
		TwilioTVAAPI = 21,
		TwilioF2FAPI = 22,
		AudioAnalyticsService = 23,
		TraceFaxService = 24,
		ClientReceiverService = 25,
		TrackerDevelopment = 26,
		TrackerProduction = 27,
		EventActionService = 29,
        TraceAudioService = 31,
        ScreenRecordingSystem = 32,
        PciAgentWeb = 33,
        TvodRestService = 34,
        TraceAutoDialer = 35,
        Custom = 36,
        TraceOcrService = 37,
        DocumentIndexingService = 38,
		TraceApi = 39,
		/// <summary>
		/// Other names the parts use for the kinds above; each keeps the kind's number.
		/// </summary>
		FAX = TraceAudioService,
		Import = ImportService,
		Export = DataExportService,
		/// <summary>
		/// Setting groups named by the parts with no earlier kind; new numbers.
		/// </summary>
		WebConfigKeys = 40,
		AllClients = 41,
		AllSubmissionClients = 42,
		LOCAL = 43,
		Optical = 44,
		SmtpTransactionLocal = 45,
		SystemVariables = 46,
		Tracker = 47,
		Aldavo = 48,
		Common = 49,
		Crsl = 50,
		GeneralSystem = 51,
		GlobalSetting = 52,
		Server = 53,
		/// <summary>
		/// AllServices is kept well above the other kinds so new kinds fit below it.
		/// </summary>
		AllServices = 9999
	}
}
