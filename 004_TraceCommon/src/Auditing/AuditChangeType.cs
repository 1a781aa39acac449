/*
 * Audit event codes, grouped into numeric blocks by area: tracker in the 10s, notifications in the
 * 30s, assignments in the 50s, transactions from 70 to 86, patients in the 100s, admin in the
 * 120s, fax in the 140s, audio in the 150s and quality manager in the 200s, then one block for
 * each hundred from 300 to 900. Several names alias an earlier value, so two names share one
 * stored number and that number alone cannot tell them apart.
 */
namespace Trace.Common.Auditing
{
    public enum AuditChangeType
    {
        TrackerLogin = 10,
        TrackerDisplayHelp = 11,
        TrackerAddressBook = 12,
        NotificationSent = 30,
        NotificationRead = 31,
        AssignmentAdd = 50,
        AssignmentDelete = 51,
        TransactionView = 70,
        TransactionAnnotatedChild = 71,
        TransactionAnnotatedParent = 72,
        TransactionArchive = 73,
        TransactionUnarchive = 74,
        TransactionEmail = 75,
        TransactionDelete = 76,
        TransactionExport = 77,
        TransactionDocumentationLetter = 78,
        TransactionCombine = 79,
        TransactionRotate = 80,
        TransactionPrint = 81,
        TransactionDownload = 82,
        /// <summary>
        /// Aliases of 81 and 82. Turning either number back into a name with ToString or
        /// Enum.GetName may give either name, because .NET does not define which of several
        /// duplicate names it returns.
        /// </summary>
        TransactionPatientPrint = TransactionPrint,
        TransactionPatientDownload = TransactionDownload,
        TransactionSecureSend = 83,
        TransactionUnifiedSendEmail = 84,
        /// <summary>
        /// The transaction block runs past 80 into 83 to 86, so the next free transaction number is
        /// 87.
        /// </summary>
        TransactionDeletedPagesParent = 85,
        TransactionDeletedPagesChild = 86,
        PatientAdd = 100,
        PatientRemove = 101,
        PatientUpdate = 102,
        PatientUpdateCustomFields = 103,
        PatientReconcile = 104,
        PatientSetSnooze = 105,
        PatientServiceAutoReconcile = 106,
        AdminDestinationCodeChange = 120,
        AdminCustomFieldsChange = 121,
        AdminStandardFieldsChange = 122,
        AdminRemoteIDChange = 123,
        AdminAddInsuranceProviders = 124,
        AdminUserAccountInfoUpdate = 125,
        AdminUserAccountInfoViewed = 126,
        AdminUserSignatureAdd = 127,
        AdminCustomFieldCreate = 128,
        AdminCopyWorklistEntry = 129,
        AdminSecurityGroupAdd = 130,
        AdminSecurityGroupRemove = 131,
        FaxMarkComplete = 140,
        FaxBlacklistRemove = 141,
        FaxBlacklistAdd = 142,
        FaxWhitelistRemove = 143,
        FaxWhitelistAdd = 144,
        FaxSplitChild = 145,
        FaxSplitParent = 146,
        FaxRemovedFailedFax = 147,
        FaxForward = 148,
        FaxForwardChild = 149,
        AudioBlackoutStart = 150,
        AudioBlackoutStop = 151,
        QualityManagerRecordingAccess = 200,
        QualityManagerLogin = 201,
        QualityManagerPdfDownload = 202,
        QualityManagerScorecardAccess = 203,
        QualityManagerAudioFileDownload = 204,
        QualityManagerScorecardDelete = 205,
        ExternalDownloadRequest = 300,
        ReportCustomDelete = 400,
        ReportCustomSave = 401,
        ReportCustomQuery = 402,
        DirectOutboundMessageCreated = 500,
        DirectOutboundMessageSendSuccess = 501,
        DirectOutboundMessageSendFailure = 502,
        DirectInboundMessageReceived = 503,
        OrderExceptionReconciliation = 600,
        IncompleteOrderReconciliation = 601,
        AudioSearchUserPerformedSearch = 700,
        TranscriptionSaved = 800,
        DocumentIndexingUpload = 900,

        // The names the Tracker audit (Trace.Clients TrackerAudit) writes, on the numbers above.
        Owner_CopyWorklist = AdminCopyWorklistEntry,
        /// <summary>
        /// Equals 601, so parsing either name gives 601, and a stored 601 cannot show which name
        /// was used.
        /// </summary>
        BackgroundTask_IncompleteOrderReconciled = IncompleteOrderReconciliation
    }
}
