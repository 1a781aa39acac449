/*
 * Indexes each parsed patient by name, date of birth, account and record number, without an HL7
 * lookup, then writes its custom fields and runs the patient index events. Every patient is
 * attempted, and sequence numbers count only patients whose index row was written.
 */
using System;
using Trace.Common.Patients;
using Trace.Common.Transactions;
using Trace.Integration.Import.DataAccess;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Import.ImportPostProcessorDerivations
{
    public class ImportPostProcessorManual : BaseClasses.ImportPostProcessor
    {
        internal override void DoPostProcessing()
        {
            if (this.FileInfo.PatientList.Count == 0)
            {
                return;
            }

            int assignmentSequence = 0;

            DocumentTransactionDataAccess da = new DocumentTransactionDataAccess(this.CurrentServer.AldavoDb);

            // Shared across patients to read the transaction type for the index events.
            Transaction t = new Transaction(this.CurrentServer);

            foreach (var item in this.FileInfo.PatientList)
            {
                try
                {
                    // A failure anywhere in one patient, including a single field, skips the rest
                    // of that patient. seq advances once the patient row is written, so the next
                    // patient never reuses it.
                    int seq = assignmentSequence + 1;

                    da.IndexManualPatient(item.LastName, item.FirstName, item.DOB, item.AccountNumber, item.MedicalRecordNumber, this.TrackingNumber, seq, this.FileInfo.AssignmentUserID);
                    assignmentSequence = seq;

                    // set the fields
                    foreach (var field in item.FieldList)
                    {
                        // There is no inner try here, unlike the HL7 processor, so the events
                        // below run only when every field write for this patient succeeds.
                        da.SetCustomField(this.TrackingNumber, seq, field.FieldID, field.FieldValue);
                    }

                    PatientEventHelper.ProcessPatientIndexEvents(t.GetTransactionTranType(this.TrackingNumber), this.TrackingNumber, seq, this.CurrentServer.AldavoDb);
                }
                catch (Exception ex)
                {
                    Log.LogException(ApplicationEnum.Import, "ImportPostProcessorManual.DoPostProcessing", $"Error post processing TrackNo {TrackingNumber} in loop", TrackingNumber, ex, System.Diagnostics.TraceEventType.Error);
                }
            }
        }
    }
}
