namespace LandaRen.Core
{
	/// <summary>
	/// The purpose of this enumeration is to identify the applications a Message
	/// object can be associated with.
	/// </summary>
	public enum ApplicationEnum
	{
		/// <summary>
		/// Zero is the default of an unset field, so unassigned messages read as Unknown.
		/// </summary>
		Unknown = 0,
		Tracker = 1,
		PixCert = 2,
		VoiceOnDemand = 3,
		FaxCertInbound = 4,
		/// <summary>
		/// The values are explicit and have gaps, so each member keeps its number when others are
		/// added; renumbering would change what stored values mean.
		/// </summary>
		FaxCertArchive = 6,
		FaxCert = 7,
		AutomatedCall = 8,
		MonitoredCall = 9,
		AllCallMonitoring = 10,
		AllCallOnDemand = 11,
		Forms = 12,
		VoiCentral = 13,
		Document = 14,
		QualityManager = 15,
		AudioImport = 16,
		AudioDischarge = 17,
		AudioFaceToFace = 18,
		BackgroundTaskService = 20,
		PciAgent = 21,
        AudioSearch = 22,
        ArchiveService = 24,
		ExportService = 25,
		TraceVoiceOnDemandApi = 26,
		ImportService = 27,
		ImagingService = 28,
		CoreLibrary = 30,
		ScheduledReportService = 31,
		EventActionService = 32,
        ClientApiWebService = 33,
        ClientReceiverService = 34,
        ImportServiceCloud = 35,
        SecureSendUploaderService = 37,
        OcrService = 38,
        AutoDialerService = 39,
        AdminTool = 40,
        Custom = 41,
        TraceVoiceAutoRecord = 42,
        FaxLogicRouterService = 43,
        CommonLibrary = 44,
        ClientsLibrary = 45,
        ServicesLibrary = 46,
        SalesforceLibrary = 47,
        ScreenRecordingLibrary = 48,
        ScreenRecordingService = 49,
        TranscriptionService = 50,
        TraceVoiceAnywhere = 51,
        AutoUpdater = 52,
        FaxCoversheetManager = 53,
        FaxLogicReceiver = 54,
        RightFaxLocalProcessorService = 55,
        TracePrintService = 56,
        DocumentIndexingService = 57,
		TraceIntegrationApi = 58,
		DocumentIndexingServiceHl7Index = 59,
		/// <summary>
		/// All sits far above the numbered applications so new members can be added below it
		/// without meeting it.
		/// </summary>
		All = 1000
	}
}
