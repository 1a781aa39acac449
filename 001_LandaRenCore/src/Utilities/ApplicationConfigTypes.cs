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
		/// AllServices is kept well above the other kinds so new kinds fit below it.
		/// </summary>
		AllServices = 9999
	}
}
