/*
 * Indexes each parsed patient against an HL7 visit, fills in its custom fields, then runs the
 * patient index events for the transaction. The visit is looked up by the patient ID joined with
 * the site ID, plus the account number, and falls back to the UNASSIGNED account. Sequence numbers
 * go only to patients that were indexed. Each per-patient error is logged, so later patients still
 * run.
 */
using System;
using Trace.Common.Patients;
using Trace.Common.Transactions;
using Trace.Integration.Import.DataAccess;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Import.ImportPostProcessorDerivations
{
    public class ImportPostProcessorHL7 : BaseClasses.ImportPostProcessor
    {
        internal override void DoPostProcessing()
        {
            if (this.FileInfo.PatientList.Count == 0)
            {
                return;
            }

            int assignmentSequence = 0;

            ApplicationEnum iType = ApplicationEnum.Import;

            iType.LogDetail("ImportPostProcessorHL7.DoPostProcessing",
                $"Processing HL7 patient indexing for {this.TrackingNumber}; {this.FileInfo.PatientList.Count} patients listed.", this.TrackingNumber, System.Diagnostics.TraceEventType.Information);

            DocumentTransactionDataAccess da = new DocumentTransactionDataAccess(this.CurrentServer.AldavoDb);

            // Created once and reused to read the transaction type for each patient's events.
            Transaction t = new Transaction(this.CurrentServer);

            foreach (var item in this.FileInfo.PatientList)
            {
                // For example, patient ID 12345 at site 7 gives "12345-7".
                string id = item.PrimaryPatientID + "-" + this.FileInfo.SiteID;
                
                iType.LogDetail("ImportPostProcessorHL7.DoPostProcessing",
                $"Processing patient; tracking number={this.TrackingNumber}; id={item.PrimaryPatientID}; site id={this.FileInfo.SiteID}; account={item.AccountNumber}; concatenated id={id}.",
                this.TrackingNumber, System.Diagnostics.TraceEventType.Information);
                
                int hl7visitId = da.GetPatientHL7VisitID(id, item.AccountNumber);

                // Zero means no visit under this account, so the lookup is retried against the
                // UNASSIGNED account.
                if (hl7visitId == 0)
                {
                    hl7visitId = da.GetPatientHL7VisitID(id, "UNASSIGNED");
                }

                // A patient with no visit from either lookup is skipped and uses no sequence
                // number.
                if (hl7visitId > 0)
                {
                    try
                    {
                        // seq is fixed before the calls so the index, the fields and the events
                        // all use the same number. It advances once the index row is written, so
                        // a later failure does not let the next patient reuse the number.
                        int seq = assignmentSequence + 1;
                        da.IndexHL7Patient(this.TrackingNumber, hl7visitId, seq, this.FileInfo.AssignmentUserID);
                        assignmentSequence = seq;

                        // set the fields
                        foreach (var field in item.FieldList)
                        {
                            try
                            {
                                // A failing field is logged, and the other fields and the index
                                // events still run.
                                da.SetCustomField(this.TrackingNumber, seq, field.FieldID, field.FieldValue);
                            }
                            catch (Exception ex)
                            {
                                Log.LogException(ApplicationEnum.Import, "ImportPostProcessorHL7.DoPostProcessing", $"Error post processing in loop for TrackNo {TrackingNumber}", TrackingNumber, ex, System.Diagnostics.TraceEventType.Error);
                            }
                        }

                        // Events run after all fields are set. An exception here goes to the outer
                        // handler after the sequence has already advanced.
                        PatientEventHelper.ProcessPatientIndexEvents(t.GetTransactionTranType(this.TrackingNumber), this.TrackingNumber, seq, this.CurrentServer.AldavoDb);
                    }
                    catch (Exception ex)
                    {
                        Log.LogException(ApplicationEnum.Import, "ImportPostProcessorHL7.DoPostProcessing", "Error post processing in loop", ex, System.Diagnostics.TraceEventType.Error);
                    }
                }
            }
        }
    }
}
