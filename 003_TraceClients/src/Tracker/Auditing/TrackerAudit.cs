/*
 * Builds structured XML audit records for actions taken in the Tracker application, in related
 * applications and by background services, and stores each one through the shared Audit insert.
 * Each public method usually shapes a Changes root holding a Change element with a group attribute
 * and a Notes element. It then passes that tree with a change type, a changing-data flag, an
 * optional user id, an optional tracking number, an application and optional visit ids to one of
 * two private helpers. Those helpers forward everything, together with the database of the server
 * given at construction, to Audit.InsertAuditEvent or its async form. The server is the only
 * shared state, so the methods are independent and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Trace.Common.Auditing;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Auditing
{
    /// <summary>
    /// Holds no state beyond the server, and each public method builds its own XML tree and makes
    /// one insert call. The two page-deletion methods are the exception: they make no call at all
    /// when given no pages.
    /// </summary>
    public class TrackerAudit
    {
        /// <summary>
        /// The server is kept for the object's lifetime, and every insert reads
        /// CurrentServer.AldavoDb at the time of the call.
        /// </summary>
        public TrackerAudit(Server curSever)
        {
            // There is no null check here, so a null server goes unnoticed until the first insert
            // reads AldavoDb from it. That call then throws NullReferenceException, rather than
            // the constructor.
            CurrentServer = curSever;
        }

        private Server CurrentServer { get; set; }

        #region insert audit

        /// <summary>
        /// This is the synchronous path for every public method except the three Async ones. It
        /// adds only the database taken from CurrentServer and passes every other argument through
        /// unchanged, so how nulls are stored is left to Audit.InsertAuditEvent.
        /// </summary>
        private void InsertAuditEvent(AuditChangeType changeType, bool isChangingData, string userId, int? trackingNumber, ApplicationEnum? application, int? visitId, int? hl7VisitId, XmlNode xml)
        {
            Audit.InsertAuditEvent(CurrentServer.AldavoDb, changeType, isChangingData, userId, trackingNumber, application, visitId, hl7VisitId, xml);
        }

        /// <summary>
        /// Only PatientUpdateDataAsync, PatientUpdateCustomFieldsAsync and ViewedTransactionAsync
        /// use this helper. Awaiting the insert lets any exception it raises surface through the
        /// caller's task.
        /// </summary>
        private async Task InsertAuditEventAsync(AuditChangeType changeType, bool isChangingData, string userId, int? trackingNumber, ApplicationEnum? application, int? visitId, int? hl7VisitId, XmlNode xml)
        {
            await Audit.InsertAuditEventAsync(CurrentServer.AldavoDb, changeType, isChangingData, userId, trackingNumber, application, visitId, hl7VisitId, xml);
        }

        #endregion

        #region login

        public void TrackerLogin(string userId)
        {
            // The Change element holds nothing but its group, so a login entry's meaning rests on
            // the change type and the fixed note. No tracking number or visit ids are attached.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Information")),
                new XElement("Notes", "User logged into Tracker"));
            // This entry is marked as not changing data. Only the page-deletion, scorecard-delete,
            // patient reconcile, update, custom-field and removal entries and the fax-complete
            // entry pass true; every other method in this class passes false.
            InsertAuditEvent(AuditChangeType.TrackerLogin, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region addressbook

        public void AddressBookChange(string userId, string action, string addressEntry)
        {
            // addressEntry becomes element text, so LINQ to XML escapes any markup characters in
            // it. A null entry is ignored as content and yields an empty Address element rather
            // than an exception.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change"), new XElement("Address", addressEntry)),
                new XElement("Notes", "Address book was modified: " + action));
            // action reaches only the note text; for example, action "Add" gives "Address book was
            // modified: Add". No transaction is involved, so the tracking number is null.
            InsertAuditEvent(AuditChangeType.TrackerAddressBook, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region custom reports

        public void DeleteCustomReport(string userId, int queryId)
        {
            // The report id appears only inside the note, so queryId 42 gives "Deleted Custom
            // Report ID: 42". It is not a structured attribute, so anyone querying these entries
            // must parse the text.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Custom Report")),
                new XElement("Notes", "Deleted Custom Report ID: " + queryId));
            InsertAuditEvent(AuditChangeType.ReportCustomDelete, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Writes the parent side of a page move, where pagesToDelete lists the pages taken out of
        /// parentTrackingNumber into childTrackingNumber. DeletedDocumentPagesChild writes the
        /// matching child-side entry. A null list throws when Count is read.
        /// </summary>
        public void DeletedDocumentPagesParent(string userId, int parentTrackingNumber, int childTrackingNumber, List<int> pagesToDelete)
        {
            // An empty list writes no audit row at all, so callers cannot rely on one entry per
            // call.
            if (pagesToDelete.Count == 0) {
                return;
            }

            var pageChanges = new XElement("Pages");
            // Page order and duplicates are kept exactly as given. For example, pages [3, 5, 5]
            // yield three Page elements numbered 3, 5 and 5.
            foreach (var page in pagesToDelete) {
                pageChanges.Add(new XElement("Page", new XAttribute("number", page)));
            }

            // The Page elements sit under Change/PagesDeleted/Pages. In this entry Notes is nested
            // inside Change rather than placed beside it.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"),
                    new XElement("TrackingNumber", new XAttribute("parent", parentTrackingNumber), new XAttribute("child", childTrackingNumber)),
                    new XElement("PagesDeleted", pageChanges),
                    new XElement("Notes", string.Format("Deleted pages from this transaction to new transaction: {0}", childTrackingNumber)))
            );

            // The entry is filed under the parent tracking number and marked as changing data, so
            // it appears in the parent transaction's history.
            InsertAuditEvent(AuditChangeType.TransactionDeletedPagesParent, true, userId, parentTrackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// This is the child-side twin of DeletedDocumentPagesParent, but its arguments come child
        /// first, then parent. The XML attributes still label each value parent and child.
        /// </summary>
        public void DeletedDocumentPagesChild(string userId, int childTrackingNumber, int parentTrackingNumber, List<int> pagesToDelete)
        {
            // Uses the same empty-list early return as the parent method, so a call with no pages
            // writes neither side of the pair.
            if (pagesToDelete.Count == 0) {
                return;
            }
            var pageChanges = new XElement("Pages");
            foreach (var page in pagesToDelete) {
                pageChanges.Add(new XElement("Page", new XAttribute("number", page)));
            }

            // Differs from the parent entry only in the wrapper name PagesDeletedFromParent and in
            // the note, which names the parent. For example, parent 1001 gives "Transaction
            // created via pages deleted from parent: 1001".
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"),
                    new XElement("TrackingNumber", new XAttribute("parent", parentTrackingNumber), new XAttribute("child", childTrackingNumber)),
                    new XElement("PagesDeletedFromParent", pageChanges),
                    new XElement("Notes", string.Format("Transaction created via pages deleted from parent: {0}", parentTrackingNumber))));

            // Filed under the child tracking number, so the new transaction's history records
            // where its pages came from.
            InsertAuditEvent(AuditChangeType.TransactionDeletedPagesChild, true, userId, childTrackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        public void DeleteScorecard(string userId, int scorecardId, int trackingNumber, string referenceNumber, string enteredByName)
        {
            // Every detail, including the scorecard id and who entered it, goes into one formatted
            // note, and Change carries only its group. A null referenceNumber or enteredByName is
            // formatted by string.Format as empty text.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Scorecard Deleted")),
                new XElement("Notes", string.Format("User {0} deleted scorecard {1} for transaction with tracking number {2} and reference number {3} created by {4}.", userId, scorecardId, trackingNumber, referenceNumber, enteredByName)));
            // Recorded with the Quality Manager scorecard change type and Tracker as the
            // application, filed under the transaction and marked as changing data.
            InsertAuditEvent(AuditChangeType.QualityManagerScorecardDelete, true, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        public void SaveCustomReport(string userId, string description)
        {
            // A null description leaves the note as "Saved Custom Report: " with nothing after it,
            // because string concatenation treats null as empty.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Custom Report")),
                new XElement("Notes", "Saved Custom Report: " + description));
            InsertAuditEvent(AuditChangeType.ReportCustomSave, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        public void RunCustomReport(string userId)
        {
            // Records only that a custom query ran; no report id, query text or result count is
            // kept.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Custom Report")),
                new XElement("Notes", "Run Custom Report"));
            InsertAuditEvent(AuditChangeType.ReportCustomQuery, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region View and Download Transaction

        /// <summary>
        /// No user id is passed for this access from outside the application. Instead, the token
        /// and time string are stored as raw text exactly as supplied, as the identifying details.
        /// </summary>
        public void ExternalTransactionDownloadRequest(string token, string time, int trackingNumber)
        {
            // Here TrackingNumber is an element with the number as its text, not the parent and
            // child attributes used by the split and page-deletion entries.
            var xml = new XElement("Changes",
                new XElement("Change",
                    new XAttribute("group", "Transaction"),
                    new XElement("TrackingNumber", trackingNumber),
                    new XElement("UserToken", token),
                    new XElement("UtcTime", time)),
                new XElement("Notes", "Outside application viewed/downloaded transaction"));
            InsertAuditEvent(AuditChangeType.ExternalDownloadRequest, false, null, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Builds the same entry as ExternalTransactionDownloadRequest, but with an IPAddress
        /// element in place of UtcTime. Both use the ExternalDownloadRequest change type, so only
        /// the element names tell them apart.
        /// </summary>
        public void ExternalTransactionDownloadRequest2(string token, string ipAddress, int trackingNumber)
        {
            var xml = new XElement("Changes",
                new XElement("Change",
                    new XAttribute("group", "Transaction"),
                    new XElement("TrackingNumber", trackingNumber),
                    new XElement("UserToken", token),
                    new XElement("IPAddress", ipAddress)),
                new XElement("Notes", "Outside application viewed/downloaded transaction"));
            InsertAuditEvent(AuditChangeType.ExternalDownloadRequest, false, null, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Records the source side of a fax split, and FaxSplitFromParent writes the matching entry
        /// for the new transaction. There is no empty-list check here, so an empty pageRange still
        /// writes an entry with an empty Pages element.
        /// </summary>
        public void FaxSplitToChild(string userId, int parentTrackingNumber, int trackingNumber, int patientNumber, int? visitId, int? hl7VisitId, Collection<int> pageRange)
        {
            var pageChanges = new XElement("Pages");
            foreach (var page in pageRange) {
                pageChanges.Add(new XElement("Page", new XAttribute("number", page)));
            }

            // Missing visit ids are written as -1 in the XML, so visitId null and hl7VisitId 88
            // give visitID="-1" and hl7VisitID="88". The insert call still receives the raw
            // nullable values, not -1.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"),
                    new XElement("TrackingNumber", new XAttribute("parent", parentTrackingNumber), new XAttribute("child", trackingNumber)),
                    new XElement("Patient", new XAttribute("number", patientNumber), new XAttribute("visitID", visitId ?? -1), new XAttribute("hl7VisitID", hl7VisitId ?? -1)),
                    pageChanges),
                new XElement("Notes", "Transaction was split into another transaction"));
            // Filed under parentTrackingNumber, the transaction the pages left, with the
            // FaxSplitChild change type.
            InsertAuditEvent(AuditChangeType.FaxSplitChild, false, userId, parentTrackingNumber, ApplicationEnum.Tracker, visitId, hl7VisitId, xml.GetXmlNode());
        }

        /// <summary>
        /// Mirror of FaxSplitToChild that builds the same XML apart from the note.
        /// </summary>
        public void FaxSplitFromParent(string userId, int parentTrackingNumber, int trackingNumber, int patientNumber, int? visitId, int? hl7VisitId, Collection<int> pageRange)
        {
            var pageChanges = new XElement("Pages");
            foreach (var page in pageRange) {
                pageChanges.Add(new XElement("Page", new XAttribute("number", page)));
            }

            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"),
                    new XElement("TrackingNumber", new XAttribute("parent", parentTrackingNumber), new XAttribute("child", trackingNumber)),
                    new XElement("Patient", new XAttribute("number", patientNumber), new XAttribute("visitID", visitId ?? -1), new XAttribute("hl7VisitID", hl7VisitId ?? -1)),
                    pageChanges),
                new XElement("Notes", "Transaction originated from a transaction that was split"));
            // Filed under trackingNumber, the new transaction, with the FaxSplitParent change
            // type. Each side of the split therefore carries the type named after the other side.
            InsertAuditEvent(AuditChangeType.FaxSplitParent, false, userId, trackingNumber, ApplicationEnum.Tracker, visitId, hl7VisitId, xml.GetXmlNode());
        }

        #endregion

        #region Transaction Assignment

        /// <summary>
        /// userId is the person making the change, while userIdAssigned and groupIdAssigned
        /// identify the assignee, each kept with its display name.
        /// </summary>
        public void SetAssignment(int trackingNumber, string userId, string userIdAssigned, string userIdAssignedName, string groupIdAssigned, string groupIdAssignedName)
        {
            // Every value is coalesced to an empty string because XAttribute rejects a null value
            // with ArgumentNullException. An assignment to a group alone therefore shows userID=""
            // and userName="".
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"),
                    new XElement("Assignment",
                        new XAttribute("userID", userIdAssigned ?? string.Empty),
                        new XAttribute("groupID", groupIdAssigned ?? string.Empty),
                        new XAttribute("userName", userIdAssignedName ?? string.Empty),
                        new XAttribute("groupName", groupIdAssignedName ?? string.Empty))),
                new XElement("Notes", "Assignment Set"));
            InsertAuditEvent(AuditChangeType.AssignmentAdd, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Removal records only ids, not names, so showing who was unassigned requires looking the
        /// names up elsewhere.
        /// </summary>
        public void RemoveAssignment(int trackingNumber, string userId, string userIdAssigned, string groupIdAssigned)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"),
                    new XElement("Assignment", new XAttribute("userID", userIdAssigned ?? string.Empty), new XAttribute("groupID", groupIdAssigned ?? string.Empty))),
                new XElement("Notes", "Assignment Removed"));
            InsertAuditEvent(AuditChangeType.AssignmentDelete, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Shares AssignmentDelete with RemoveAssignment, and the two are told apart only by the
        /// missing Assignment element and the note.
        /// </summary>
        public void RemoveAllAssignments(int trackingNumber, string userId)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction")),
                new XElement("Notes", "All Assignments Removed"));
            InsertAuditEvent(AuditChangeType.AssignmentDelete, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Archive, Unarchive Transaction

        /// <summary>
        /// sourceOfArchive defaults to "Tracker" and appears in the note only when no user id is
        /// given.
        /// </summary>
        public void ArchiveTransaction(int trackingNumber, string userId, string sourceOfArchive = "Tracker")
        {
            // The note names the user when there is one and the source otherwise. For example,
            // userId "u1" gives "Archive Transaction - archived via: u1", while null or "" with
            // the default gives "Archive Transaction - archived via: Tracker".
            string archiveSource = "Archive Transaction - archived via: " + (string.IsNullOrEmpty(userId) ? sourceOfArchive : userId);
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"),
                    new XElement("Archive", new XAttribute("trackingNumber", trackingNumber))),
                new XElement("Notes", archiveSource));
            // userId is passed through even when it is null or empty, so an automated archive
            // reaches the insert without a user.
            InsertAuditEvent(AuditChangeType.TransactionArchive, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// An entry written by the background service, so it has no user id and records
        /// WindowsService as the application instead of Tracker.
        /// </summary>
        public void OrderExceptionReconciled(int trackingNumber)
        {
            string archiveSource = "Order Exception transaction reconciled via the background task service";
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"),
                    new XElement("Reconciled", new XAttribute("trackingNumber", trackingNumber))),
                new XElement("Notes", archiveSource));
            // Passes null as the user id, since the note credits the change to the background task
            // service.
            InsertAuditEvent(AuditChangeType.OrderExceptionReconciliation, false, null, trackingNumber, ApplicationEnum.WindowsService, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Same shape as OrderExceptionReconciled, differing only in its note and change type. Both
        /// repeat the tracking number as an attribute of a Reconciled element.
        /// </summary>
        public void IncompleteOrderReconciled(int trackingNumber)
        {
            string archiveSource = "Incomplete Order transaction reconciled via the background task service";
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"),
                    new XElement("Reconciled", new XAttribute("trackingNumber", trackingNumber))),
                new XElement("Notes", archiveSource));
            InsertAuditEvent(AuditChangeType.BackgroundTask_IncompleteOrderReconciled, false, null, trackingNumber, ApplicationEnum.WindowsService, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Counterpart to ArchiveTransaction with a fixed note, which never substitutes a source
        /// for a missing user id.
        /// </summary>
        public void UnarchiveTransaction(int trackingNumber, string userId)
        {
            var xml = new XElement("Changes", new XElement("Change", new XAttribute("group", "Transaction"),
                new XElement("Unarchive", new XAttribute("trackingNumber", trackingNumber))),
                new XElement("Notes", "Unarchive Transaction"));
            InsertAuditEvent(AuditChangeType.TransactionUnarchive, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Reconcile Patient

        /// <summary>
        /// visitId uses -1 to mean there is no user-entered visit. With -1 the note reads
        /// "Reconciled HL7 unassigned patient"; any other value gives "Reconciled user-entered
        /// patient to HL7".
        /// </summary>
        public void ReconcilePatient(string userId, int trackingNumber, int patientNumber, int visitId, int hl7VisitId)
        {
            // The XML keeps the raw -1, so in that case the stored document and the visitId passed
            // to the insert differ.
            var xml = new XElement("Changes", new XElement("Change", new XAttribute("group", "Patient"),
                        new XElement("Reconcile", new XAttribute("patientNumber", patientNumber), new XAttribute("visitID", visitId), new XAttribute("hl7VisitID", hl7VisitId))),
                        new XElement("Notes", visitId == -1 ? "Reconciled HL7 unassigned patient" : "Reconciled user-entered patient to HL7"));
            // hl7VisitId is a plain int here, so it is always passed. For example, visitId -1 with
            // hl7VisitId 55 passes a null visitId and an hl7VisitId of 55.
            InsertAuditEvent(AuditChangeType.PatientReconcile, true, userId, trackingNumber, ApplicationEnum.Tracker, visitId != -1 ? (int?)visitId : null, hl7VisitId, xml.GetXmlNode());
        }

        #endregion

        #region Export Patient

        /// <summary>
        /// Every patient value is optional, and a missing patient number means the whole
        /// transaction was exported.
        /// </summary>
        public void ExportTransaction(string userId, int trackingNumber, int? patientNumber, int? visitId, int? hl7VisitId)
        {
            // Null ids become -1 in the attributes, and the note depends on patientNumber alone.
            // For example, 7 gives "Export Patient #7", while null gives "Whole transaction
            // submitted - no patient data".
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"),
                new XElement("Export", new XAttribute("patientNumber", patientNumber ?? -1), new XAttribute("visitID", visitId ?? -1), new XAttribute("hl7VisitID", hl7VisitId ?? -1))),
                new XElement("Notes", patientNumber.HasValue ? "Export Patient #" + patientNumber : "Whole transaction submitted - no patient data"));

            // visitId and hl7VisitId reach the insert as given, nulls included, unlike the -1
            // values written in the XML.
            InsertAuditEvent(AuditChangeType.TransactionExport, false, userId, trackingNumber, ApplicationEnum.Tracker, visitId, hl7VisitId, xml.GetXmlNode());
        }

        #endregion

        #region Snooze

        /// <summary>
        /// When snoozeDate is null, DateTime.MinValue is written both in the attribute and in the
        /// note.
        /// </summary>
        public void SetSnooze(string userId, int trackingNumber, bool isSnoozing, DateTime? snoozeDate)
        {
            // The attribute and the note format values differently. XAttribute writes the bool as
            // lowercase true or false and the date in XML round-trip form, while the note
            // concatenates the date in the current culture's default format.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"), new XElement("Snooze", new XAttribute("setting", isSnoozing), new XAttribute("date", snoozeDate ?? DateTime.MinValue))),
                new XElement("Notes", !isSnoozing ? "Record snoozing turned off" : "Patient record being snoozed until " + (snoozeDate ?? DateTime.MinValue)));
            // Although the change type names a patient, only the tracking number is recorded; no
            // visit ids are passed.
            InsertAuditEvent(AuditChangeType.PatientSetSnooze, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Transcription

        /// <summary>
        /// Records a saved transcription against the transaction and keeps the audio's tracking
        /// number as an attribute.
        /// </summary>
        public void SavedTranscription(string userId, int trackingNumber, int audioTrackingNumber)
        {
            // The audioTrackingNumber attribute is attached to Change itself and Transcription is
            // an empty element, so anyone reading the entry must look for the attribute on Change.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"), new XElement("Transcription"),
                new XAttribute("audioTrackingNumber", audioTrackingNumber)),
                new XElement("Notes", "Transcription saved"));
            InsertAuditEvent(AuditChangeType.TranscriptionSaved, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region owner

        #region Modify Destination Codes

        /// <summary>
        /// A free-text entry in which logInformation is the whole description and Change holds only
        /// its group. ModifyCustomFields, ModifyStandardFields, RemoteIdChange and
        /// AddInsuranceProviders build the same XML and differ only in change type.
        /// </summary>
        public void ModifyDestinationCodes(string userId, string logInformation)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change")),
                new XElement("Notes", logInformation));
            InsertAuditEvent(AuditChangeType.AdminDestinationCodeChange, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Modify Custom Fields

        /// <summary>
        /// Builds the same XML as ModifyDestinationCodes; only AdminCustomFieldsChange separates
        /// these entries.
        /// </summary>
        public void ModifyCustomFields(string userId, string logInformation)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change")),
                new XElement("Notes", logInformation));
            InsertAuditEvent(AuditChangeType.AdminCustomFieldsChange, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Modify Standard Fields

        /// <summary>
        /// Builds the same XML as ModifyDestinationCodes; only AdminStandardFieldsChange separates
        /// these entries.
        /// </summary>
        public void ModifyStandardFields(string userId, string logInformation)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change")),
                new XElement("Notes", logInformation));
            InsertAuditEvent(AuditChangeType.AdminStandardFieldsChange, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region CopyWorklist

        /// <summary>
        /// userId is the person making the change and userIdRecipient is the user who receives the
        /// copied worklist. The recipient is element text, so a null value gives an empty element.
        /// </summary>
        public void CopyWorklist(string userId, string userIdRecipient, string logInformation)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change"),
                    new XElement("UserID_Recipient", userIdRecipient)),
                new XElement("Notes", logInformation));
            InsertAuditEvent(AuditChangeType.Owner_CopyWorklist, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Displaying Help

        /// <summary>
        /// An informational entry like TrackerLogin, with no transaction attached.
        /// </summary>
        public void DisplayHelp(string userId)
        {
            var xml = new XElement("Changes", new XElement("Change", new XAttribute("group", "Information")),
                new XElement("Notes", "User displayed help"));
            InsertAuditEvent(AuditChangeType.TrackerDisplayHelp, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion



        #endregion

        #region transaction

        #region Combine Transaction

        /// <summary>
        /// trackingNumber is the new combined transaction, and sourceTrackingNumbers lists the
        /// transactions it was built from, in the order given.
        /// </summary>
        public void CombineTransaction(string userId, int trackingNumber, int[] sourceTrackingNumbers)
        {
            var trackingNumbers = new XElement("Transactions");
            // Each source becomes a TrackingNumber element with the number as text. An empty array
            // leaves an empty Transactions element, and a null array throws before anything is
            // written.
            foreach (int num in sourceTrackingNumbers) {
                trackingNumbers.Add(new XElement("TrackingNumber", num.ToString()));
            }

            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"), trackingNumbers),
                new XElement("Notes", "Transaction was created by combining other transactions"));
            // Filed under the combined transaction only; no entries are written under the source
            // transactions here.
            InsertAuditEvent(AuditChangeType.TransactionCombine, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Email Transaction

        /// <summary>
        /// isLink only chooses the note, stating whether a link or a copy was sent; the recipients
        /// are written the same way in both cases.
        /// </summary>
        public void EmailTransaction(string userId, int trackingNumber, string[] emailRecipients, bool isLink)
        {
            var recipients = new XElement("Recipients");
            // A null address throws here because XAttribute rejects null values. The exception
            // comes before the insert, so no partial entry is stored.
            foreach (string recip in emailRecipients) {
                recipients.Add(new XElement("Recipient", new XAttribute("address", recip)));
            }

            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"), recipients),
                new XElement("Notes", isLink ? "Link to transaction was sent to recipients" : "Copy of transaction was sent to recipients"));
            InsertAuditEvent(AuditChangeType.TransactionEmail, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// This overload takes one preformatted details string and an optional tracking number. It
        /// records under TransactionUnifiedSendEmail rather than the array overload's
        /// TransactionEmail.
        /// </summary>
        public void EmailTransaction(string userId, int? trackingNumber, string emailDetails)
        {
            // emailDetails is wrapped in a CDATA section, so markup-like characters in it are kept
            // as literal text instead of being escaped.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"), new XElement("Email", new XCData(emailDetails))),
                new XElement("Notes", "Emailed item"));
            InsertAuditEvent(AuditChangeType.TransactionUnifiedSendEmail, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Delete Transaction

        /// <summary>
        /// Only the tracking number identifies what was deleted; no other detail of the transaction
        /// is recorded.
        /// </summary>
        public void DeleteTransaction(string userId, int trackingNumber)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction")),
                new XElement("Notes", "Deleted transaction"));
            InsertAuditEvent(AuditChangeType.TransactionDelete, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Notification

        /// <summary>
        /// Filed under the transaction with the Notification group and no detail beyond the fixed
        /// note.
        /// </summary>
        public void MarkNotificationRead(string userId, int trackingNumber)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Notification")),
                new XElement("Notes", "Marked notification as read"));
            InsertAuditEvent(AuditChangeType.NotificationRead, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Inbound Fax

        public void MarkInboundFaxComplete(string userId, int trackingNumber)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction")),
                new XElement("Notes", "Inbound fax marked complete"));
            // Marked as changing data, unlike the view, print, email and assignment entries on
            // transactions.
            InsertAuditEvent(AuditChangeType.FaxMarkComplete, true, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #endregion

        #region remote admin

        #region Remote ID Change

        /// <summary>
        /// Builds the same free-text XML as ModifyDestinationCodes, recorded under
        /// AdminRemoteIDChange.
        /// </summary>
        public void RemoteIdChange(string userId, string logInformation)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change")),
                new XElement("Notes", logInformation));
            InsertAuditEvent(AuditChangeType.AdminRemoteIDChange, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Change Security Group

        /// <summary>
        /// isAdding only chooses between AdminSecurityGroupAdd and AdminSecurityGroupRemove; in
        /// both cases the note comes entirely from logInformation.
        /// </summary>
        public void SecurityGroupChange(string userId, string logInformation, bool isAdding)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change")),
                new XElement("Notes", logInformation));
            InsertAuditEvent((isAdding ? AuditChangeType.AdminSecurityGroupAdd : AuditChangeType.AdminSecurityGroupRemove), false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Add Insurance Providers

        /// <summary>
        /// Builds the same free-text XML as ModifyDestinationCodes, recorded under
        /// AdminAddInsuranceProviders.
        /// </summary>
        public void AddInsuranceProviders(string userId, string logInformation)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change")),
                new XElement("Notes", logInformation));
            InsertAuditEvent(AuditChangeType.AdminAddInsuranceProviders, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #endregion

        #region Patient HL7 and Modified Data

        /// <summary>
        /// Unlike the -1 convention used elsewhere, missing ids become empty-string attributes. For
        /// example, visitId 12 with hl7VisitId null gives visitID="12", hl7VisitID="" and the note
        /// "Updating User Entered Patient Information".
        /// </summary>
        public void PatientUpdateData(string userId, int? hl7VisitId, int? visitId)
        {
            // The note depends only on whether hl7VisitId is present, so an update with both ids
            // still reads as an HL7 update.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Patient"),
                    new XElement("Patient", new XAttribute("visitID", visitId.HasValue ? visitId.Value.ToString() : string.Empty), new XAttribute("hl7VisitID", hl7VisitId.HasValue ? hl7VisitId.Value.ToString() : string.Empty))),
                    new XElement("Notes", hl7VisitId.HasValue ? "Updating HL7 Patient Information" : "Updating User Entered Patient Information"));
            // No tracking number is passed, so this entry is tied to the visit ids alone.
            InsertAuditEvent(AuditChangeType.PatientUpdate, true, userId, null, ApplicationEnum.Tracker, visitId, hl7VisitId, xml.GetXmlNode());
        }

        /// <summary>
        /// Uses the same XML and arguments as PatientUpdateData but awaits the async insert; the
        /// two methods need to be changed together.
        /// </summary>
        public async Task PatientUpdateDataAsync(string userId, int? hl7VisitId, int? visitId)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Patient"),
                    new XElement("Patient", new XAttribute("visitID", visitId.HasValue ? visitId.Value.ToString() : string.Empty), new XAttribute("hl7VisitID", hl7VisitId.HasValue ? hl7VisitId.Value.ToString() : string.Empty))),
                    new XElement("Notes", hl7VisitId.HasValue ? "Updating HL7 Patient Information" : "Updating User Entered Patient Information"));
            await InsertAuditEventAsync(AuditChangeType.PatientUpdate, true, userId, null, ApplicationEnum.Tracker, visitId, hl7VisitId, xml.GetXmlNode());
        }

        #endregion

        #region Patient Custom Fields Data

        /// <summary>
        /// Missing ids are written as -1. The visit attribute is spelled VisitID here, while the
        /// other patient entries write visitID, and since XML names are case-sensitive, queries
        /// must match each spelling.
        /// </summary>
        public void PatientUpdateCustomFields(string userId, int trackingNumber, int patientNumber, int? visitId, int? hl7VisitId)
        {
            // Here Notes is nested inside Change rather than placed beside it.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Patient"),
                    new XElement("Patient", new XAttribute("number", patientNumber), new XAttribute("VisitID", visitId ?? -1), new XAttribute("hl7VisitID", hl7VisitId ?? -1)),
                    new XElement("Notes", "Updating custom field data in transaction for patient")));
            InsertAuditEvent(AuditChangeType.PatientUpdateCustomFields, true, userId, trackingNumber, ApplicationEnum.Tracker, visitId, hl7VisitId, xml.GetXmlNode());
        }

        /// <summary>
        /// Async twin of PatientUpdateCustomFields with identical XML, including the VisitID
        /// spelling.
        /// </summary>
        public async Task PatientUpdateCustomFieldsAsync(string userId, int trackingNumber, int patientNumber, int? visitId, int? hl7VisitId)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Patient"),
                    new XElement("Patient", new XAttribute("number", patientNumber), new XAttribute("VisitID", visitId ?? -1), new XAttribute("hl7VisitID", hl7VisitId ?? -1)),
                    new XElement("Notes", "Updating custom field data in transaction for patient")));
            await InsertAuditEventAsync(AuditChangeType.PatientUpdateCustomFields, true, userId, trackingNumber, ApplicationEnum.Tracker, visitId, hl7VisitId, xml.GetXmlNode());
        }

        #endregion

        #region Patient Removal

        public void RemovePatientFromTransaction(string userId, int trackingNumber, int patientNumber, int? visitId, int? hl7VisitId)
        {
            // Missing ids become -1 in the XML, while the raw nullable ids go to the insert marked
            // as changing data.
            var xml = new XElement("Changes", new XElement("Change", new XAttribute("group", "Patient"),
                        new XElement("Patient", new XAttribute("number", patientNumber), new XAttribute("visitID", visitId ?? -1), new XAttribute("hl7VisitID", hl7VisitId ?? -1))),
                    new XElement("Notes", "Removing patient from transaction"));
            InsertAuditEvent(AuditChangeType.PatientRemove, true, userId, trackingNumber, ApplicationEnum.Tracker, visitId, hl7VisitId, xml.GetXmlNode());
        }

        #endregion

        #region faxes

        #region Remove Number From Blacklist

        /// <summary>
        /// The four list methods below share one XML shape: a Fax element that holds the number as
        /// an attribute. A null faxNumber makes XAttribute throw ArgumentNullException before any
        /// insert.
        /// </summary>
        public void RemoveNumberFromBlacklist(string userId, string faxNumber)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change"), new XElement("Fax", new XAttribute("number", faxNumber))),
                new XElement("Notes", "Fax number removed from blacklist"));
            InsertAuditEvent(AuditChangeType.FaxBlacklistRemove, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Add Number To Blacklist

        /// <summary>
        /// Same shape as RemoveNumberFromBlacklist, differing only in note and change type.
        /// </summary>
        public void AddNumberToBlacklist(string userId, string faxNumber)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change"), new XElement("Fax", new XAttribute("number", faxNumber))),
                new XElement("Notes", "Fax number added to blacklist"));
            InsertAuditEvent(AuditChangeType.FaxBlacklistAdd, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Remove Number From Whitelist

        /// <summary>
        /// Same shape as the blacklist entries, recorded under FaxWhitelistRemove.
        /// </summary>
        public void RemoveNumberFromWhitelist(string userId, string faxNumber)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change"), new XElement("Fax", new XAttribute("number", faxNumber))),
                new XElement("Notes", "Fax number removed from whitelist"));
            InsertAuditEvent(AuditChangeType.FaxWhitelistRemove, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Add Number To Whitelist

        /// <summary>
        /// Same shape as the blacklist entries, recorded under FaxWhitelistAdd.
        /// </summary>
        public void AddNumberToWhitelist(string userId, string faxNumber)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change"), new XElement("Fax", new XAttribute("number", faxNumber))),
                new XElement("Notes", "Fax number added to whitelist"));
            InsertAuditEvent(AuditChangeType.FaxWhitelistAdd, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Forwarding

        /// <summary>
        /// faxDetail is wrapped in CDATA, as in the email-details overload, so it is stored as
        /// literal text.
        /// </summary>
        public void SendFax(string userId, string faxDetail, int trackingNumber)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"), new XElement("Fax", new XCData(faxDetail))),
                new XElement("Notes", "Forwarded fax"));
            InsertAuditEvent(AuditChangeType.FaxForward, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Recorded under FaxForward just like SendFax, so only the note marks an entry as a
        /// resend.
        /// </summary>
        public void ResendFax(string userId, string faxDetail, int trackingNumber)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"), new XElement("Fax", new XCData(faxDetail))),
                new XElement("Notes", "Resending fax"));
            InsertAuditEvent(AuditChangeType.FaxForward, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Filed under the new fax's trackingNumber with FaxForwardChild, and the originating
        /// number appears only in the note. For example, 500 gives "Fax originated from TN# 500".
        /// </summary>
        public void SentFax(string userId, string faxDetail, int trackingNumber, int originalTrackingNumber)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"), new XElement("Fax", new XCData(faxDetail))),
                new XElement("Notes", string.Format("Fax originated from TN# {0}", originalTrackingNumber)));
            InsertAuditEvent(AuditChangeType.FaxForwardChild, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }
        #endregion

        #endregion

        #region user info

        /// <summary>
        /// userId is the administrator, userIdModified is the account that was changed, and
        /// logInformation supplies the note. A null userIdModified makes XAttribute throw.
        /// </summary>
        public void UserAccountChange(string userId, string userIdModified, string logInformation)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change"), new XElement("User", new XAttribute("modified", userIdModified))),
                new XElement("Notes", logInformation));
            InsertAuditEvent(AuditChangeType.AdminUserAccountInfoUpdate, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Records that an account was viewed, even though nothing changes.
        /// </summary>
        public void UserAccountView(string userId, string userIdViewed)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change"), new XElement("User", new XAttribute("viewed", userIdViewed))),
                new XElement("Notes", "Viewed user details"));
            InsertAuditEvent(AuditChangeType.AdminUserAccountInfoViewed, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Records only who set whose signature; the signature itself is not stored.
        /// </summary>
        public void UserSetSignature(string userId, string userIdModified)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "System Change"), new XElement("User", new XAttribute("modified", userIdModified))),
                new XElement("Notes", "Set user signature"));
            InsertAuditEvent(AuditChangeType.AdminUserSignatureAdd, false, userId, null, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region DocumentationLetter

        public void DocumentationLetter(string userId, int trackingNumber, int? patientNumber, int? visitId, int? hl7VisitId)
        {
            // Missing ids become empty-string attributes here, as in PatientUpdateData, not -1.
            // Notes sits inside Change.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"),
                    new XElement("Patient", new XAttribute("number", patientNumber.HasValue ? patientNumber.Value.ToString() : string.Empty), new XAttribute("visitID", visitId.HasValue ? visitId.Value.ToString() : string.Empty), new XAttribute("hl7VisitID", hl7VisitId.HasValue ? hl7VisitId.Value.ToString() : string.Empty))),
                    new XElement("Notes", "Documentation Letter"));
            // The nullable visit ids reach the insert unchanged, while the patient number appears
            // only in the XML.
            InsertAuditEvent(AuditChangeType.TransactionDocumentationLetter, false, userId, trackingNumber, ApplicationEnum.Tracker, visitId, hl7VisitId, xml.GetXmlNode());
        }

        #endregion

        #region ViewedTransaction

        public void ViewedTransaction(string userId, int trackingNumber)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction")),
                    new XElement("Notes", "Viewed transaction"));
            // Nothing here checks for an earlier view, so each call writes its own row.
            InsertAuditEvent(AuditChangeType.TransactionView, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Async twin of ViewedTransaction that builds identical XML.
        /// </summary>
        public async Task ViewedTransactionAsync(string userId, int trackingNumber)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction")),
                    new XElement("Notes", "Viewed transaction"));
            await InsertAuditEventAsync(AuditChangeType.TransactionView, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region annotation

        /// <summary>
        /// The parent and child annotation entries build the same XML from logInformation and
        /// differ only in change type. The caller's trackingNumber decides which transaction each
        /// side is filed under.
        /// </summary>
        public void AnnotateTransactionParent(string userId, int trackingNumber, string logInformation)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction")),
                new XElement("Notes", logInformation));
            InsertAuditEvent(AuditChangeType.TransactionAnnotatedParent, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        public void AnnotateTransactionChild(string userId, int trackingNumber, string logInformation)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction")),
                new XElement("Notes", logInformation));
            InsertAuditEvent(AuditChangeType.TransactionAnnotatedChild, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region quality

        /// <summary>
        /// Records QualityManager as the application and ties the entry to the transaction whose
        /// recording was opened.
        /// </summary>
        public void QualityManagerRecordingAccess(string userId, int trackingNumber)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Quality Manager")),
                new XElement("Notes", "Recording accessed in Quality Manager"));
            InsertAuditEvent(AuditChangeType.QualityManagerRecordingAccess, false, userId, trackingNumber, ApplicationEnum.QualityManager, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Login is recorded under QualityManagerRecordingAccess, the same change type as a
        /// recording access. Only the Information group, the note and the missing tracking number
        /// tell the two apart.
        /// </summary>
        public void QualityManagerLogin(string userId)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Information")),
                new XElement("Notes", "User logged into Quality Manager"));
            InsertAuditEvent(AuditChangeType.QualityManagerRecordingAccess, false, userId, null, ApplicationEnum.QualityManager, null, null, xml.GetXmlNode());
        }

        #endregion

        #region transaction in/out

        /// <summary>
        /// attachment chooses both the change type and the note. True gives TransactionDownload
        /// with "User downloaded transaction", and false gives TransactionPrint with "User printed
        /// transaction".
        /// </summary>
        public void DownloadTransaction(int trackingNumber, bool attachment, string userId)
        {
            // The IsDownload text comes from bool.ToString, so it reads True or False with a
            // capital letter, unlike the lowercase booleans XAttribute writes elsewhere.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"), new XElement("TrackingNumber", trackingNumber),
                new XElement("IsDownload", attachment.ToString())),
                new XElement("Notes", attachment ? "User downloaded transaction" : "User printed transaction"));
            InsertAuditEvent(attachment ? AuditChangeType.TransactionDownload : AuditChangeType.TransactionPrint, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Adds the patient number to what DownloadTransaction records. The Patient element sits
        /// under the root beside Change, not inside it.
        /// </summary>
        public void DownloadPatientTransaction(int trackingNumber, bool attachment, int patientNumber, string userId)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"), new XElement("TrackingNumber", trackingNumber),
                new XElement("IsDownload", attachment.ToString())),
                new XElement("Patient", new XAttribute("number", patientNumber)),
                new XElement("Notes", attachment ? "User downloaded transaction" : "User printed transaction"));
            InsertAuditEvent(attachment ? AuditChangeType.TransactionDownload : AuditChangeType.TransactionPrint, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region DirectX

        #region Outbound

        /// <summary>
        /// The recipient is element text, so a null recipient gives an empty element rather than an
        /// exception.
        /// </summary>
        public void DirectOutboundMessageCreated(string userId, int trackingNumber, string recipient)
        {
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Direct"),
                    new XElement("TrackingNumber", trackingNumber),
                    new XElement("Recipient", recipient)),
                new XElement("Notes", $"New outbound direct message created from tracking number {trackingNumber}"));
            InsertAuditEvent(AuditChangeType.DirectOutboundMessageCreated, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// The success and failure entries reuse DirectOutboundMessageCreated as their change type,
        /// so the outcome is recorded only in the note.
        /// </summary>
        public void DirectOutboundMessageSendSuccess(string userId, int trackingNumber)
        {
            var xml = new XElement("Changes", new XElement("Change", new XAttribute("group", "Direct")),
                new XElement("Notes", $"Outbound direct message created from tracking number {trackingNumber} was sent successfully."));
            InsertAuditEvent(AuditChangeType.DirectOutboundMessageCreated, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Differs from DirectOutboundMessageSendSuccess only in the wording of the note.
        /// </summary>
        public void DirectOutboundMessageSendFailure(string userId, int trackingNumber)
        {
            var xml = new XElement("Changes", new XElement("Change", new XAttribute("group", "Direct")),
                new XElement("Notes", $"Outbound direct message created from tracking number {trackingNumber} failed to send."));
            InsertAuditEvent(AuditChangeType.DirectOutboundMessageCreated, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region Inbound

        /// <summary>
        /// Inbound messages have no acting user, so null is passed as userId. Every detail is
        /// element text, so null values give empty elements, and recipientAddresses is stored as
        /// the single string it arrives as.
        /// </summary>
        public void DirectInboundMessageReceived(int trackingNumber, string sendingAddress, string subject, string assignedTeam, string recipientAddresses)
        {
            var xml = new XElement("Changes", new XElement("Change", new XAttribute("group", "Direct"),
                    new XElement("SendingAddress",  sendingAddress),
                    new XElement("Subject", subject),
                    new XElement("AssignedTeam", assignedTeam),
                    new XElement("RecipientAddresses", recipientAddresses),
                    new XElement("TrackingNumber", trackingNumber)),
                    new XElement("Notes", "Inbound direct message received."));
            InsertAuditEvent(AuditChangeType.DirectInboundMessageReceived, false, null, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #endregion

        #region Secure Send

        /// <summary>
        /// Records one recipient's outcome, and successful only changes the note. The note puts the
        /// recipient in parentheses after either "Secure Send completed" or "Secure Send failed".
        /// </summary>
        public void SecureSendTransaction(string userId, int trackingNumber, string emailRecipient, string recipientMessage, string senderName, string senderEmail, bool successful)
        {
            // senderEmail falls back to "Unknown", but emailRecipient and senderName are used as
            // attribute values without a fallback, so a null in either throws before any insert.
            // Notes is nested inside Change.
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"),
                    new XElement("Recipient", new XAttribute("address", emailRecipient)),
                    new XElement("Message", recipientMessage),
                    new XElement("Sender", new XAttribute("address", senderEmail ?? "Unknown"), new XAttribute("name", senderName)),
                    new XElement("Notes", successful ? "Secure Send completed (" + emailRecipient + ")" : "Secure Send failed (" + emailRecipient + ")")));
            InsertAuditEvent(AuditChangeType.TransactionSecureSend, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        /// <summary>
        /// Uses TransactionSecureSend, the same change type as SecureSendTransaction, so the
        /// started, completed and failed notes tell these entries apart.
        /// </summary>
        public void SecureSendTransactionQueued(string userId, int trackingNumber, string[] emailRecipients)
        {
            var recipients = new XElement("Recipients");
            foreach (string recip in emailRecipients) {
                recipients.Add(new XElement("Recipient", new XAttribute("address", recip)));
            }

            // The note joins recipients with commas and no spaces, so recipients r1 and r2 give
            // "Secure Send started (r1,r2)".
            var xml = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"), recipients),
                new XElement("Notes", "Secure Send started (" + string.Join(",", emailRecipients) + ")"));
            InsertAuditEvent(AuditChangeType.TransactionSecureSend, false, userId, trackingNumber, ApplicationEnum.Tracker, null, null, xml.GetXmlNode());
        }

        #endregion

        #region 2-Way Audio

        /// <summary>
        /// When pauseInitiater is null or empty, the note says the initiator is unknown; otherwise
        /// it names the initiator.
        /// </summary>
        public void PciAgentPauseButton(string userId, string pauseInitiater)
        {
            string notes = "Recording blackout started. Initiator unknown.";
            if (!string.IsNullOrEmpty(pauseInitiater))
                notes = $"{pauseInitiater} started a recording blackout.";
            var xml = new XElement("Changes",
                    new XElement("Change", new XAttribute("group", "Information")),
                    new XElement("Notes", notes));
            // default(int?) is null, so no tracking number or visit ids are attached, and the
            // application is PciAgent.
            InsertAuditEvent(AuditChangeType.AudioBlackoutStart, false, userId, default(int?), ApplicationEnum.PciAgent, default(int?), default(int?), xml.GetXmlNode());
        }

        /// <summary>
        /// Mirror of PciAgentPauseButton, recorded under AudioBlackoutStop. A blackout is bracketed
        /// by a start and a stop entry only if callers write both.
        /// </summary>
        public void PciAgentResumeButton(string userId, string resumeInitiater)
        {
            string notes = "Recording blackout ended. Initiator unknown.";
            if (!string.IsNullOrEmpty(resumeInitiater))
                notes = $"{resumeInitiater} ended a recording blackout.";
            var xml = new XElement("Changes",
                    new XElement("Change", new XAttribute("group", "Information")),
                    new XElement("Notes", notes));
            InsertAuditEvent(AuditChangeType.AudioBlackoutStop, false, userId, default(int?), ApplicationEnum.PciAgent, default(int?), default(int?), xml.GetXmlNode());
        }

        #endregion

        #region Audio Search

        /// <summary>
        /// Records that a search happened, with AudioSearch as the application, but keeps neither
        /// the search terms nor the results.
        /// </summary>
        public void AudioSearchUserPerformedSearch(string userId)
        {
            var xml = new XElement("Changes",
                    new XElement("Change", new XAttribute("group", "Information")),
                    new XElement("Notes", "User performed an audio search."));
            InsertAuditEvent(AuditChangeType.AudioSearchUserPerformedSearch, false, userId, default(int?), ApplicationEnum.AudioSearch, default(int?), default(int?), xml.GetXmlNode());
        }

        #endregion
    }
}
