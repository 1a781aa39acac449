/*
 * Gives each application or log source a fixed integer, so a value can be stored as a number and
 * cast back. Two aliases share numbers with earlier members, and All sits apart at 1000.
 */
namespace LandaRen.Core
{
	/// <summary>
	/// The purpose of this enumeration is to identify the applications a Message
	/// object can be associated with.
	/// </summary>
	public enum ApplicationEnum
	{
		/// <summary>
		/// Zero is the default for any unset field of this type, so an uninitialized value reads as
		/// Unknown.
		/// </summary>
		Unknown = 0,
		Tracker = 1,
		PixCert = 2,
		VoiceOnDemand = 3,
		FaxCertInbound = 4,
		/// <summary>
		/// Numbering is not contiguous: 5, 19, 23, 29 and 36 have no member. Casting one of those
		/// integers still compiles but gives an unnamed value.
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
		/// Other names the parts use for members above; each keeps the member's number.
		/// </summary>
		Form = Forms,
		/// <summary>
		/// Import shares 27 with ImportService, so a stored 27 equals both. ToString may return
		/// either name, so names are not unique keys.
		/// </summary>
		Import = ImportService,
		/// <summary>
		/// Applications and log sources named by the parts with no earlier member; new numbers.
		/// </summary>
		VoiceAutoRecordDestroyed = 60,
		/// <summary>
		/// The new members run without gaps from 60 through 104, after the highest earlier number,
		/// 59.
		/// </summary>
		FaxOutIncomplete = 61,
		VoiceBroadcastOnDemand = 62,
		TraceVoice = 63,
		HomeCareVoice = 64,
		Client = 65,
		TraceClientStl = 66,
		ApiBridge = 67,
		TraceShared = 68,
		TraceExternalEvents = 69,
		StoredProcedure = 70,
		ipWatchFAX = 71,
		TraceLibrary = 72,
		Fentelix = 73,
		Aldavo = 74,
		WeldeRio = 75,
		Transcriptionist = 76,
		TwainLibrary = 77,
		DatabaseSyncAgent = 78,
		QConvergeGeneral = 79,
		MediaMAPI = 80,
		FilingApp = 81,
		TRACEOperations = 82,
		ArcSendClient = 83,
		Trace = 84,
		WindowsService = 85,
		Undefined = 86,
		TraceConnect = 87,
		Vidiff = 88,
		Server = 89,
		LandaRenSchedulerService = 90,
		XferExport = 91,
		Audio = 92,
		WorkView = 93,
		ReportEditor = 94,
		PAsstReporting = 95,
		NuanceEditor = 96,
		MedQuist = 97,
		BWS_EXPORT = 98,
		SecureMessaging = 99,
		Email = 100,
		Sms = 101,
		TraceManager = 102,
		ExportEngine = 103,
		DailyExport = 104,
		/// <summary>
		/// All is set well above the sequence, so new members can take 105 onward without colliding
		/// with it.
		/// </summary>
		All = 1000
	}
}
