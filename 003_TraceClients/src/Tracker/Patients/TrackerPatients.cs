/*
 * Handles patient work for a tracking client bound to one server. Most public methods build a
 * fresh PatientsDataAccess on the server's AldavoDb and forward their arguments, so nothing is
 * kept between calls but the server. The two combine methods copy visits from source transactions
 * onto a target transaction, skip visits already indexed there, and fire index events for each
 * copy. GetPatientMergedPdf turns "tracking;patient" strings into print elements, folds entries so
 * a transaction printed whole appears once, and stitches the chosen pages of each stored PDF into
 * one flattened document. Reconcile and remove write their change before recording an audit entry.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Trace.Common.Patients;
using Trace.Common.Transactions;
using Trace.Common.Bases;
using Trace.Common.Media;
using Trace.Clients.Tracker.Patients.Models;
using Trace.Clients.Tracker.Auditing;
using Trace.Common.Patients.Models;
using Trace.Common.CustomFields;
using Trace.Clients.Tracker.Patients.DataAccess;
using ABCpdf12 = WebSupergoo.ABCpdf12;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Patients
{
    public class TrackerPatients
    {
        #region Local Variables

        /// <summary>
        /// Supplies the AldavoDb and AppPerformanceDb handles and the IsHl7Supported flag used
        /// below; set once by the constructor.
        /// </summary>
        private readonly Server currentServer;

        #endregion

        #region Constructor Methods

        public TrackerPatients(Server curServer)
        {
            this.currentServer = curServer;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Either id may be null; the pair is passed on unchanged, as in the other visit-keyed
        /// methods here.
        /// </summary>
        public bool IsPhotoAvailable(int? visitId, int? hl7VisitId)
        {
            var dataAccess = new PatientsDataAccess(currentServer.AldavoDb);

            return dataAccess.IsPhotoAvailable(visitId, hl7VisitId);
        }

        public byte[] GetPatientPhoto(int? visitId, int? hl7VisitId, out string mimeType)
        {
            var dataAccess = new PatientsDataAccess(currentServer.AldavoDb);

            return dataAccess.GetPatientPhoto(visitId, hl7VisitId, out mimeType);
        }

        public DateTime GetPatientPhotoDate(int? visitId, int? hl7VisitId)
        {
            var dataAccess = new PatientsDataAccess(currentServer.AldavoDb);

            return dataAccess.GetPatientPhotoDate(visitId, hl7VisitId);
        }

       
        /// <summary>
        /// Copies every visit of each source transaction onto trackingNumber, numbering the new
        /// patients from 1 in this call. For example, sources 5 and 6 with two visits each, one of
        /// 6's already on the target, use numbers 1, 2 and 3.
        /// </summary>
        public void CombinePatientInformationToTransaction(Collection<int> trackingNumberToCombine, int trackingNumber, string userId, ApplicationEnum? applicationId)
        {
            var transaction = new Transaction(currentServer);
            var patientMethod = new Patient(currentServer);
            // The target's tran type is read once and reused for every index event below.
            var tranType = transaction.GetTransactionTranType(trackingNumber);

            // Counts only visits actually indexed in this call, across all source transactions.
            int j = 1;

            foreach (int sourceTrackingNumber in trackingNumberToCombine)
            {                
                // A null patient number is the same value the string overload uses for -1, so
                // every patient row of the source is walked.
                foreach (var pd in patientMethod.GetPatientCoreData(sourceTrackingNumber, null))
                {
                    int? visitId = pd.VisitID;
                    int? hl7VisitId = pd.HL7_VisitID;

                    // Prevents the same visit being indexed to the target twice, including when
                    // two sources share a visit.
                    if (!IsVisitIndexedToTransaction(visitId, hl7VisitId, trackingNumber))
                    {
                        // A row with neither id has no visit to index and is skipped without using
                        // a number.
                        if (visitId != null || hl7VisitId != null)
                        {
                            var customFieldHelper = new CustomFields(currentServer, userId, true, null);
                            // Custom field values are loaded from the source patient so they
                            // travel with the copy; a missing patient number is sent as -1.
                            customFieldHelper.LoadCustomFieldData(pd.TrackNo, pd.PatientNo ?? -1);

                            patientMethod.IndexToVisit(visitId, hl7VisitId, trackingNumber, j, customFieldHelper.FieldList, userId, applicationId);
                            // The event uses the same number j just given to IndexToVisit, so both
                            // refer to the new patient.
                            PatientEventHelper.ProcessPatientIndexEvents(tranType, trackingNumber, j, this.currentServer.AldavoDb, (int)Actor.User);
                            j++;
                        }
                    }
                }
            }                        
        }

        /// <summary>
        /// Same as the overload above, but each entry is "tracking;patient", letting the caller
        /// pick single patients; a patient part of -1 takes all of that transaction's patients.
        /// </summary>
        public void CombinePatientInformationToTransaction(Collection<string> trackPatientsToCombine, int trackingNumber, string userId, ApplicationEnum? applicationId)
        {
            var transaction = new Transaction(currentServer);
            var patientMethod = new Patient(currentServer);
            var tranType = transaction.GetTransactionTranType(trackingNumber);

            int j = 1;
            foreach (string trackPatient in trackPatientsToCombine)
            {
                // Both parts must be integers or int.Parse throws; an entry without ';' makes
                // trackPat[1] throw IndexOutOfRangeException.
                string[] trackPat = trackPatient.Split(";".ToCharArray());
                int patTrack = int.Parse(trackPat[0]);
                int? patNo = int.Parse(trackPat[1]);

                if (patNo == -1)
                {
                    patNo = null;
                }
                foreach (var pd in patientMethod.GetPatientCoreData(patTrack, patNo))
                {
                    int? visitId = pd.VisitID;
                    int? hl7VisitId = pd.HL7_VisitID;

                    if (!IsVisitIndexedToTransaction(visitId, hl7VisitId, trackingNumber))
                    {
                        if (visitId != null || hl7VisitId != null)
                        {
                            var customFieldHelper = new CustomFields(currentServer, userId, true, null);
                            customFieldHelper.LoadCustomFieldData(pd.TrackNo, pd.PatientNo ?? -1);

                            patientMethod.IndexToVisit(visitId, hl7VisitId, trackingNumber, j, customFieldHelper.FieldList, userId, applicationId);
                            PatientEventHelper.ProcessPatientIndexEvents(tranType, trackingNumber, j, this.currentServer.AldavoDb, (int)Actor.User);
                            j++;
                        }
                    }
                }
            }            
        }
        /// <summary>
        /// The server's HL7 setting is passed along so the search can take it into account.
        /// </summary>
        public async Task<List<PatientListMatchItem>> GetPatientOnlyListingAsync(PatientSearchItem searchItem)
        {
            var dataAccess = new PatientsDataAccess(currentServer.AldavoDb);

            return await dataAccess.GetPatientOnlyListingAsync(searchItem, currentServer.IsHl7Supported);
        }

        public DataTable GetPatientTrackingData(string userId, string[] secGroupList, int? visitId, int? hl7VisitId)
        {
            var dataAccess = new PatientsDataAccess(currentServer.AldavoDb);

            return dataAccess.GetPatientTrackingData(userId, secGroupList, visitId, hl7VisitId);
        }

        public List<PatientSearchMatchItem> SearchForReconcileEligiblePatients(PatientQuery query, string userId, bool isReconcilingManualPatient)
        {
            var dataAccess = new PatientsDataAccess(currentServer.AldavoDb);

            return dataAccess.SearchForReconcileEligiblePatients(query, userId, isReconcilingManualPatient);
        }

        /// <summary>
        /// The pageAssociations text is stored as given; GetPatientMergedPdf later reads it back
        /// through GetPatientPageRange and parses it as a page range.
        /// </summary>
        public void SetPatientPageRange(int trackingNumber, int patientNumber, string pageAssociations)
        {
            var dataAccess = new PatientsDataAccess(currentServer.AldavoDb);
            dataAccess.SetPatientPageRange(trackingNumber, patientNumber, pageAssociations);
        }

        private string GetPatientPageRange(int trackingNumber, int patientNumber)
        {
            var dataAccess = new PatientsDataAccess(currentServer.AldavoDb);
            return dataAccess.PatientPageRangeFound(trackingNumber, patientNumber);
        }

        public string GetAccountNumber(int hl7VisitId)
        {
            var dataAccess = new PatientsDataAccess(currentServer.AldavoDb);

            return dataAccess.GetAccountNumber(hl7VisitId);
        }

        /// <summary>
        /// Runs in a fixed order: link the patient to the HL7 visit, record the reconciliation in
        /// the AppPerformanceDb database, then audit. visitId is not used by the first step, only
        /// by the record and audit.
        /// </summary>
        public void ReconcilePatientToHl7(int trackingNumber, int patientNumber, int visitId, int hl7VisitId, string userId)
        {
            var dataAccess = new PatientsDataAccess(currentServer.AldavoDb);
            dataAccess.ReconcilePatientToHl7(trackingNumber, hl7VisitId, patientNumber);
            dataAccess.RecordPatientReconciliation(trackingNumber, patientNumber, visitId, hl7VisitId, currentServer.AppPerformanceDb);

            var auditMethod = new TrackerAudit(currentServer);
            auditMethod.ReconcilePatient(userId, trackingNumber, patientNumber, visitId, hl7VisitId);
        }

        /// <summary>
        /// Each input string is "tracking;patient", with -1 meaning the whole transaction. The
        /// caller receives the built Doc.
        /// </summary>
        public ABCpdf12.Doc GetPatientMergedPdf(Collection<string> patientTrackingList)
        {
            var trackerList = new List<PatientPrintElement>(patientTrackingList.Count);
            foreach (string element in patientTrackingList)
            {
                // An entry without ';' makes vals[1] throw IndexOutOfRangeException.
                var vals = element.Split(";".ToCharArray());
                int? patientNumber = Change.ToInt(vals[1]);
                if (patientNumber == -1)
                {
                    patientNumber = null;
                }
                var model = new PatientPrintElement
                {
                    TrackingNumber = Change.ToInt(vals[0]),
                    PatientNumber = patientNumber
                };
                // A missing patient number means the whole transaction, so no saved range is
                // looked up for it.
                string pageRange = model.PatientNumber.HasValue ? GetPatientPageRange(model.TrackingNumber, model.PatientNumber.Value) : null;
                // No saved range, or an empty one, leaves PageRange null, which below means every
                // page of the transaction's PDF.
                model.PageRange = !string.IsNullOrEmpty(pageRange) ? new Collection<int>(NumUtil.ParsePageRange(pageRange)) : null;

                trackerList.Add(model);
            }

            // Built from trackerList so that a transaction printed whole is not also printed in
            // part.
            var printList = new List<PatientPrintElement>();

            foreach (var patImage in trackerList)
            {
                int tn = patImage.TrackingNumber;
                // Once a whole-transaction element for tn is queued, later entries for tn are
                // dropped.
                if (!printList.Where(item => item.TrackingNumber == tn && item.PageRange == null).Any())
                {
                    int? patientNumber = patImage.PatientNumber;
                    // Whole-transaction entries and a lone entry for a tracking number go in as
                    // they are; a lone patient with no saved range therefore prints the whole
                    // document.
                    if (!patientNumber.HasValue)
                    {
                        printList.Add(patImage);
                    }
                    else if (trackerList.Where(item => item.TrackingNumber == tn).Count() == 1)
                    {
                        printList.Add(patImage);
                    }
                    else if (trackerList.Where(item => item.TrackingNumber == tn && item.PageRange == null).ToList().Any())
                    {
                        // When several entries share tn and any of them lacks a range, the whole
                        // transaction prints once. For example, "10;1" with a saved range and
                        // "10;2" without one give a single full copy of 10, and the second entry
                        // is then dropped by the check above. If every entry has a range, each
                        // range is added in turn.
                        var newPatImage = new PatientPrintElement
                        {
                            TrackingNumber = tn,
                            PatientNumber = null,
                            PageRange = null
                        };
                        printList.Add(newPatImage);
                    }
                    else
                    {
                        printList.Add(patImage);
                    }
                }
            }

            // Pages are appended here in printList order.
            var pdfDoc = new ABCpdf12.Doc();

            var mediaManager = new MediaManager(currentServer, null);

            foreach (var patImage in printList)
            {
                // A transaction with no stored PDF is skipped, and its entry adds no pages.
                var trackingCopyMedia = mediaManager.GetTransactionFileWithExtension(patImage.TrackingNumber, "pdf", null, false);
                if (trackingCopyMedia != null)
                {
                    ABCpdf12.Doc trackingDoc = new ABCpdf12.Doc();
                    trackingDoc.Read(trackingCopyMedia.Data);
                    if (patImage.PageRange == null)
                    {
                        // ABCpdf page numbers start at 1.
                        for (int i = 1; i <= trackingDoc.PageCount; i++)
                        {
                            // Selecting the page first makes MediaBox below report that page's
                            // size, so pages of mixed sizes keep their own.
                            trackingDoc.PageNumber = i;
                            var page = new ABCpdf12.Doc();
                            page.MediaBox.String = trackingDoc.MediaBox.String;
                            // Setting Rect to the whole media box makes AddImageDoc draw the
                            // source page over the full new page.
                            page.Rect.String = page.MediaBox.String;
                            page.AddImageDoc(trackingDoc, i, null);
                            pdfDoc.Append(page);
                            page.Clear();
                        }
                    }
                    else
                    {
                        // Pages are taken in the order the range lists them; the same copy steps
                        // as above are used.
                        foreach (int pageNumber in patImage.PageRange)
                        {
                            trackingDoc.PageNumber = pageNumber;
                            var pageDoc = new ABCpdf12.Doc();
                            pageDoc.MediaBox.String = trackingDoc.MediaBox.String;
                            pageDoc.Rect.String = pageDoc.MediaBox.String;
                            pageDoc.AddImageDoc(trackingDoc, pageNumber, null);
                            pdfDoc.Append(pageDoc);
                            pageDoc.Clear();
                        }
                    }
                }
            }

            // Flatten acts on the current page, so each page is selected before it is flattened.
            for (int i = 1; i <= pdfDoc.PageCount; i++)
            {
                pdfDoc.PageNumber = i;
                pdfDoc.Flatten();
            }

            // Adds an empty dictionary and points the document's /Info entry at it, then fills in
            // the title, author and other fields.
            int docId = pdfDoc.AddObject("<< >>");
            pdfDoc.SetInfo(-1, "/Info:Ref", docId.ToString());
            pdfDoc.SetInfo(docId, "/Title:Text", "Batch Documents");
            pdfDoc.SetInfo(docId, "/Author:Text", "Northwind Health");
            pdfDoc.SetInfo(docId, "/Subject:Text", "Trace Combined Records");
            pdfDoc.SetInfo(docId, "/Creator:Text", "Northwind Health");
            pdfDoc.SetInfo(docId, "/Producer:Text", "Tracker.NET");
            // PDF date strings start with "D:"; only the day is written, with no time part.
            pdfDoc.SetInfo(docId, "/CreationDate:Text", String.Format("D:{0}", DateTime.Today.ToString("yyyyMMdd")));

            return pdfDoc;
        }      

        public DataTable GetPatientSplitFaxData(int trackingNumber)
        {
            var dataAccess = new PatientsDataAccess(currentServer.AldavoDb);

            return dataAccess.GetPatientSplitFaxData(trackingNumber);
        }        

        /// <summary>
        /// Indicates if a patient visit is already indexed to a transaction
        /// </summary>
        /// <param name="visitId">VisitId in the VisitLog table</param>
        /// <param name="hl7VisitId">VisitId in the HL7 message log</param>
        /// <param name="trackingNumber">the transaction identification that may already have a indexedto the visit (1 only).</param>
        /// <returns>True when a patient/visit exists for the transaction; False otherwise.</returns>
        private bool IsVisitIndexedToTransaction(int? visitId, int? hl7VisitId, int trackingNumber)
        {
            var dataAccess = new PatientsDataAccess(currentServer.AldavoDb);

            return dataAccess.IsVisitIndexedToTransaction(visitId, hl7VisitId, trackingNumber);
        }

        /// <summary>
        /// Removes the patient from the transaction patient list.
        /// </summary>
        /// <param name="userId">the identifier for the user</param>
        /// <param name="trackingNumber">the transaction id</param>
        /// <param name="patientNumber">the patient id</param>
        public void RemovePatientFromTransaction(string userId, int trackingNumber, int patientNumber)
        {
            // Filled by TryGetPatientVisit and passed to the audit record; its return value is not
            // checked.
            int? visitId;
            int? hl7VisitId;

            // The visit ids are looked up before the patient is removed, so the audit entry can
            // carry them.
            new Patient(currentServer).TryGetPatientVisit(trackingNumber,
                                                patientNumber,
                                                out visitId,
                                                out hl7VisitId);

            var patientDataAccess = new PatientsDataAccess(this.currentServer.AldavoDb);

            patientDataAccess.RemovePatientFromTransaction(trackingNumber, patientNumber);

            //record the removal for audit purposes
            var trackerAudit = new TrackerAudit(currentServer);
            trackerAudit.RemovePatientFromTransaction(userId, trackingNumber, patientNumber, visitId, hl7VisitId);
        }
        #endregion
    }
}
