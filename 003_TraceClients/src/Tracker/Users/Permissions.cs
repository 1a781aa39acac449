/*
 * Turns one user's raw permission record into a typed object of flags and text settings.
 * GetUserPermissions and GetUserPermissionsAsync open a PermissionsDataAccess on the server's
 * AldavoDb connection. They fetch a PermissionsData for the given hospital, department, team and
 * user and hand it to ProcessUserPermissions, which copies each field across. Most fields pass
 * through ToBool with false as its argument, a few pass true, one is inverted, one is compared
 * with zero, and five text fields are copied unchanged. No state is shared between calls, and each
 * fetch yields a new Permissions instance.
 */
namespace Trace.Clients.Tracker.Users
{
    using System.Threading.Tasks;
    using LandaRen.Core.Servers;
    using LandaRen.Core.Utilities;
    using Trace.Clients.Tracker.Users.Models;
    using Trace.Clients.Tracker.Users.DataAccess;

    /// <summary>
    /// Every property here is assigned in ProcessUserPermissions. A new property needs its own
    /// mapping there, or it keeps its type default (false or null) after every fetch.
    /// </summary>
    public class Permissions
    {
        /// <summary>
        /// Filled from IsDashboardEnabled with true passed to ToBool, where most flags pass false.
        /// The tools, fax and patients tab flags, CanChangeCoversheetNotes and
        /// UserAllowedToSaveManualPatient also pass true.
        /// </summary>
        public bool IsDashboardEnabled { get; set; }
        public bool IsQualityModuleEnabled { get; set; }

        public bool IsFaxValidationRequired { get; set; }

        /// <summary>
        /// Copied as text from the record's OutboundAlertFor with no conversion, so it is null
        /// whenever that field is null.
        /// </summary>
        public string DaysOutboundAlertFor { get; set; }

        /// <summary>
        /// Copied as text from InboundAlertFor, in the same way as DaysOutboundAlertFor.
        /// </summary>
        public string DaysInboundAlertFor { get; set; }

        /// <summary>
        /// Mapped from the record's RemoteIDMgt field.
        /// </summary>
        public bool CanAccessRemoteIDManagement { get; set; }

        /// <summary>
        /// Text copied straight from the record's RoutingMgt field and not converted to a flag.
        /// </summary>
        public string RoutingMgt { get; set; }

        public bool CanSendTranscriptRequest { get; set; }

        /// <summary>
        /// Despite its Can prefix, this holds the record's CanEditRefNo value as a string rather
        /// than a bool, so callers must interpret the text themselves.
        /// </summary>
        public string CanEditRefNo { get; set; }

        /// <summary>
        /// The record stores the opposite sense in SuppressFaxKill, so this is the negation of
        /// SuppressFaxKill.ToBool(true). When that conversion yields true, deletion is denied, and
        /// when it yields false, deletion is allowed.
        /// </summary>
        public bool CanDeleteFaxes { get; set; }

        /// <summary>
        /// Mapped from CanDeleteAllCallM.
        /// </summary>
        public bool CanDeleteAllCallMonitoring { get; set; }

        /// <summary>
        /// Mapped from CanDeleteAllCallD.
        /// </summary>
        public bool CanDeleteAllCallDemand { get; set; }

        /// <summary>
        /// Mapped from CanDeleteAutoCall.
        /// </summary>
        public bool CanDeleteAutomatedCall { get; set; }

        /// <summary>
        /// Mapped from CanDeleteMonCall.
        /// </summary>
        public bool CanDeleteMonitoredCall { get; set; }

        public bool CanDeletePixCert { get; set; }

        public bool CanDeleteDocument { get; set; }

        public bool CanDeleteForms { get; set; }

        public bool CanDeletePCCall { get; set; }

        public bool CanDeleteVoiCentral { get; set; }

        /// <summary>
        /// Mapped from the record's rptTraceStats field.
        /// </summary>
        public bool CanAccessTraceStats { get; set; }

        /// <summary>
        /// Mapped from DestCodeMgt.
        /// </summary>
        public bool CanAccessDestinationCodeManagement { get; set; }

        /// <summary>
        /// Text copied as is from ReportAccessOnly, not a flag.
        /// </summary>
        public string ReportAccessOnly { get; set; }

        /// <summary>
        /// Mapped from rptUserListing.
        /// </summary>
        public bool CanAccessUserListing { get; set; }

        /// <summary>
        /// The record's CanFax is compared with zero rather than passed through ToBool. A value of
        /// 0 or any negative number gives false, and 1 or 5 gives true.
        /// </summary>
        public bool CanFax { get; set; }
        public bool CanViewScreenRecordingsInWorklist { get; set; }

        public bool IsAdministrator { get; set; }

        public bool IsPermittedFileDownload { get; set; }

        /// <summary>
        /// Mapped from ReconcileOnIndex.
        /// </summary>
        public bool IsReconcileOnIndexEnabled { get; set; }

        public bool IsFilePrintEnabled { get; set; }

        public bool CanEmailTransactions { get; set; }
        public bool IsVoiceTabEnabled { get; set; }
        public bool IsToolsTabEnabled { get; set; }
        public bool IsFormsTabEnabled { get; set; }
        public bool IsDownloadsTabEnabled { get; set; }
        public bool IsFaxTabEnabled { get; set; }
        public bool IsPatientsTabEnabled { get; set; }

        /// <summary>
        /// Mapped from FaxTabPagingMode.
        /// </summary>
        public bool IsFaxTabPagingMode { get; set; }

        public bool CanSplitInboundFax { get; set; }
        public bool IsReadOnlyTrackerUser { get; set; }

        public bool CanAccessManagersReport { get; set; }

        public bool CanViewAllHospitals { get; set; }

        /// <summary>
        /// Mapped from IsIndexRequiredForFaxComplete, whose name differs from this one.
        /// </summary>
        public bool IsIndexRequiredBeforeComplete { get; set; }
        public bool IsRestrictingFaxDestinations { get; set; }
        public bool CanAccessQualityAndCoaching { get; set; }

        public bool CanDeleteDataQualityAndCoaching { get; set; }

        public bool CanAccessAudioSearchQualityAndCoaching { get; set; }
        public bool CanOnlyAccessAudioSearchQualityAndCoaching { get; set; }
        public bool CanUseSecureSend { get; set; }

        public bool RequireOnlyTrustedDomains { get; set; }
        public bool IsMarkFaxCompleteAfterReservation { get; set; }
        public bool IsTextReminderEnabled { get; set; }
        public bool IsDirectViewAdmin { get; set; }
        public bool IsFaxCoversheetRequired { get; set; }
        public bool IsDeleteDocPagesEnabled { get; set; }
        public bool CanSendTextForPatientForms { get; set; }

        public bool CanChangeCoversheetNotes { get; set; }
        /// <summary>
        /// This property and the three below have private setters. Outside code can read them, but
        /// only this class assigns them, through ProcessUserPermissions.
        /// </summary>
        public bool CanAccessScreenshotViewer { get; private set; }

        public bool CanDeleteExistingScorecard { get; private set; }

        public bool UserAllowedToSaveManualPatient { get; private set; }

        public bool CanAccessIndexingRulesAdmin { get; private set; }

        /// <summary>
        /// A new PermissionsDataAccess over currentServer.AldavoDb fetches the record
        /// synchronously, and ProcessUserPermissions maps it. currentServer must be non-null
        /// because its AldavoDb is read first.
        /// </summary>
        public static Permissions GetUserPermissions(Server currentServer, string homeHospital, string homeDepartment, string homeTeam, string userId)
        {
            var permissionsProvider = new PermissionsDataAccess(currentServer.AldavoDb);
            return ProcessUserPermissions(permissionsProvider.GetUserPermissions(homeHospital, homeDepartment, homeTeam, userId));
        }

        /// <summary>
        /// Works like GetUserPermissions but awaits the fetch. The mapping that follows runs
        /// synchronously once the record arrives.
        /// </summary>
        public static async Task<Permissions> GetUserPermissionsAsync(Server currentServer, string homeHospital, string homeDepartment, string homeTeam, string userId)
        {
            var permissionsProvider = new PermissionsDataAccess(currentServer.AldavoDb);
            return ProcessUserPermissions(await permissionsProvider.GetUserPermissionsAsync(homeHospital, homeDepartment, homeTeam, userId));
        }

        /// <summary>
        /// Builds a new Permissions from permissionsData in a single object initializer.
        /// permissionsData must be non-null, since every field is read from it. Being internal, it
        /// serves both fetch methods and other code in the same assembly with one mapping.
        /// </summary>
        internal static Permissions ProcessUserPermissions(PermissionsData permissionsData)
        {
            return new Permissions
            {
                DaysOutboundAlertFor = permissionsData.OutboundAlertFor,
                DaysInboundAlertFor = permissionsData.InboundAlertFor,
                CanAccessRemoteIDManagement = permissionsData.RemoteIDMgt.ToBool(false),
                RoutingMgt = permissionsData.RoutingMgt,
                CanEditRefNo = permissionsData.CanEditRefNo,
                CanDeleteFaxes = !permissionsData.SuppressFaxKill.ToBool(true),
                CanAccessTraceStats = permissionsData.rptTraceStats.ToBool(false),
                CanAccessDestinationCodeManagement = permissionsData.DestCodeMgt.ToBool(false),
                ReportAccessOnly = permissionsData.ReportAccessOnly,
                CanAccessUserListing = permissionsData.rptUserListing.ToBool(false),
                IsAdministrator = permissionsData.IsAdministrator.ToBool(false),
                CanFax = permissionsData.CanFax > 0,
                IsPermittedFileDownload = permissionsData.IsPermittedFileDownload.ToBool(false),
                IsReconcileOnIndexEnabled = permissionsData.ReconcileOnIndex.ToBool(false),
                IsFilePrintEnabled = permissionsData.IsFilePrintEnabled.ToBool(false),
                CanEmailTransactions = permissionsData.CanEmailTransactions.ToBool(false),
                IsVoiceTabEnabled = permissionsData.IsVoiceTabEnabled.ToBool(false),
                IsFormsTabEnabled = permissionsData.IsFormsTabEnabled.ToBool(false),
                IsToolsTabEnabled = permissionsData.IsToolsTabEnabled.ToBool(true),
                IsDownloadsTabEnabled = permissionsData.IsDownloadsTabEnabled.ToBool(false),
                IsFaxTabEnabled = permissionsData.IsFaxTabEnabled.ToBool(true),
                IsPatientsTabEnabled = permissionsData.IsPatientsTabEnabled.ToBool(true),
                CanDeleteAllCallMonitoring = permissionsData.CanDeleteAllCallM.ToBool(false),
                CanDeleteAllCallDemand = permissionsData.CanDeleteAllCallD.ToBool(false),
                CanDeleteAutomatedCall = permissionsData.CanDeleteAutoCall.ToBool(false),
                CanDeleteMonitoredCall = permissionsData.CanDeleteMonCall.ToBool(false),
                CanDeletePixCert = permissionsData.CanDeletePixCert.ToBool(false),
                CanDeleteDocument = permissionsData.CanDeleteDocument.ToBool(false),
                CanDeleteForms = permissionsData.CanDeleteForms.ToBool(false),
                CanDeletePCCall = permissionsData.CanDeletePCCall.ToBool(false),
                CanDeleteVoiCentral = permissionsData.CanDeleteVoiCentral.ToBool(false),
                IsFaxTabPagingMode = permissionsData.FaxTabPagingMode.ToBool(false),
                CanSplitInboundFax = permissionsData.CanSplitInboundFax.ToBool(false),
                IsReadOnlyTrackerUser = permissionsData.IsReadOnlyTrackerUser.ToBool(false),
                CanAccessManagersReport = permissionsData.CanAccessManagersReport.ToBool(false),
                CanViewAllHospitals = permissionsData.CanViewAllHospitals.ToBool(false),
                IsIndexRequiredBeforeComplete = permissionsData.IsIndexRequiredForFaxComplete.ToBool(false),
                IsFaxValidationRequired = permissionsData.IsFaxValidationRequired.ToBool(false),
                CanAccessQualityAndCoaching = permissionsData.CanAccessQualityAndCoaching.ToBool(false),
                IsRestrictingFaxDestinations = permissionsData.IsRestrictingFaxDestinations.ToBool(false),
                CanDeleteDataQualityAndCoaching = permissionsData.CanDeleteDataQualityAndCoaching.ToBool(false),
                CanDeleteExistingScorecard = permissionsData.CanDeleteExistingScorecard.ToBool(false),
                CanAccessAudioSearchQualityAndCoaching = permissionsData.CanAccessAudioSearchQualityAndCoaching.ToBool(false),
                CanOnlyAccessAudioSearchQualityAndCoaching =
                    permissionsData.CanOnlyAccessAudioSearchQualityAndCoaching.ToBool(false),
                CanSendTranscriptRequest = permissionsData.CanSendTranscriptRequest.ToBool(false),
                CanUseSecureSend = permissionsData.CanUseSecureSend.ToBool(false),
                IsMarkFaxCompleteAfterReservation = permissionsData.IsMarkFaxCompleteAfterReservation.ToBool(false),
                RequireOnlyTrustedDomains = permissionsData.RequireOnlyTrustedDomains.ToBool(false),
                IsDashboardEnabled = permissionsData.IsDashboardEnabled.ToBool(true),
                IsTextReminderEnabled = permissionsData.IsTextReminderEnabled.ToBool(false),
                IsFaxCoversheetRequired = permissionsData.IsFaxCoversheetRequired.ToBool(false),
                IsQualityModuleEnabled = permissionsData.IsQualityModuleEnabled.ToBool(false),
                IsDirectViewAdmin = permissionsData.IsDirectViewAdmin.ToBool(false),
                IsDeleteDocPagesEnabled = permissionsData.IsDeleteDocPagesEnabled.ToBool(false),
                CanSendTextForPatientForms = permissionsData.CanSendTextForPatientForms.ToBool(false),
                CanChangeCoversheetNotes = permissionsData.CanChangeCoversheetNotes.ToBool(true),
                CanAccessScreenshotViewer = permissionsData.CanAccessScreenshotViewer.ToBool(false),
                CanViewScreenRecordingsInWorklist = permissionsData.CanViewScreenRecordingsInWorklist.ToBool(false),
                UserAllowedToSaveManualPatient = permissionsData.UserAllowedToSaveManualPatient.ToBool(true),
                CanAccessIndexingRulesAdmin = permissionsData.CanAccessIndexingRulesAdmin.ToBool(false)
            };            
        }
    }
}
