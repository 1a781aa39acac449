/*
 * Flat internal record of per-user permission and feature settings, with one property per column
 * for mapping by name. Every property except CanFax is a string, so no value is converted to bool,
 * and code reading a flag compares the text as the column supplies it.
 */
namespace Trace.Clients.Tracker.Users.Models
{
    class PermissionsData
    {
        public string OutboundAlertFor { get; set; }
        public string InboundAlertFor { get; set; }
        public string RemoteIDMgt { get; set; }
        public string RoutingMgt { get; set; }
        public string CanEditRefNo { get; set; }
        public string SuppressFaxKill { get; set; }
        /// <summary>
        /// rptTraceStats and rptUserListing keep lower-case names. Dapper matches column names
        /// without regard to case, so the casing does not affect mapping.
        /// </summary>
        public string rptTraceStats { get; set; }
        public string DestCodeMgt { get; set; }
        public string ReconcileOnIndex { get; set; }
        public string ReportAccessOnly { get; set; }
        public string rptUserListing { get; set; }
        /// <summary>
        /// VCLockTimeout and VCLockSpan are strings too, so any numeric use means parsing them, and
        /// an empty or non-numeric value has to be handled at that point.
        /// </summary>
        public string VCLockTimeout { get; set; }
        public string VCLockSpan { get; set; }
        public string IsAdministrator { get; set; }
        /// <summary>
        /// This is the only numeric property, so it is read as a number rather than compared as
        /// text like the flags around it.
        /// </summary>
        public int CanFax { get; set; }
        public string IsPermittedFileDownload { get; set; }
        public string IsFilePrintEnabled { get; set; }
        public string CanEmailTransactions { get; set; }
        public string IsVoiceTabEnabled { get; set; }
        public string IsFormsTabEnabled { get; set; }
        public string IsDownloadsTabEnabled { get; set; }
        public string IsFaxTabEnabled { get; set; }
        public string IsPatientsTabEnabled { get; set; }
        public string CanDeleteAllCallM { get; set; }
        public string CanDeleteAllCallD { get; set; }
        public string CanDeleteAutoCall { get; set; }
        public string CanDeleteMonCall { get; set; }
        public string CanDeletePixCert { get; set; }
        public string CanDeleteForms { get; set; }
        public string CanDeletePCCall { get; set; }
        public string CanDeleteVoiCentral { get; set; }
        /// <summary>
        /// Named as a mode rather than a yes/no permission, yet typed as a string like the flags.
        /// </summary>
        public string FaxTabPagingMode { get; set; }
        public string CanSplitInboundFax { get; set; }
        public string IsReadOnlyTrackerUser { get; set; }
        public string CanAccessManagersReport { get; set; }
        public string CanViewAllHospitals { get; set; }
        public string IsIndexRequiredForFaxComplete { get; set; }
        public string IsFaxValidationRequired { get; set; }
        public string CanAccessQualityAndCoaching { get; set; }
        public string IsToolsTabEnabled { get; set; }
        public string CanDeleteDocument { get; set; }
        public string IsRestrictingFaxDestinations { get; set; }
        public string CanDeleteDataQualityAndCoaching { get; set; }
        public string CanDeleteExistingScorecard { get; set; }
        /// <summary>
        /// The CanAccess and CanOnlyAccess audio-search settings are separate columns, and nothing
        /// here enforces any relation between them.
        /// </summary>
        public string CanAccessAudioSearchQualityAndCoaching { get; set; }
        public string CanOnlyAccessAudioSearchQualityAndCoaching { get; set; }
        public string CanSendTranscriptRequest { get; set; }
        public string CanUseSecureSend { get; set; }
        public string IsMarkFaxCompleteAfterReservation { get; set; }
        public string RequireOnlyTrustedDomains { get; set; }
        public string IsDashboardEnabled { get; set; }
        public string IsTextReminderEnabled { get; set; }
        public string IsFaxCoversheetRequired { get; set; }
        public string IsQualityModuleEnabled { get; set; }
        public string IsDirectViewAdmin { get; set; }
        public string IsDeleteDocPagesEnabled { get; set; }
        public string CanSendTextForPatientForms { get; set; }
        public string CanChangeCoversheetNotes { get; set; }
        public string CanAccessScreenshotViewer { get; set; }
        public string CanViewScreenRecordingsInWorklist { get; set; }
        public string UserAllowedToSaveManualPatient { get; set; }
        /// <summary>
        /// Adding a setting means adding a property whose name matches the new column, since Dapper
        /// leaves columns without a matching property unmapped.
        /// </summary>
        public string CanAccessIndexingRulesAdmin { get; set; }
    }
}
